using Xunit;

namespace Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void GameListShowsCreateRowAndSampleGames()
        {
            var player = new Player();
            Assert.Equal("Canvas/GameList/GameRow(Clone)/GameName text \"+    Create Game\"", player.Show("Canvas/GameList/GameRow(Clone)/GameName"));
            Assert.Equal("Canvas/GameList/GameRow(Clone)#4/Playtime text \"3 h\"", player.Show("Canvas/GameList/GameRow(Clone)#4/Playtime"));
        }
    }
}
