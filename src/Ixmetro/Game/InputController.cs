/*
 * Maps the local player's input onto its Player component. Input System callbacks write the
 * movement axes, and on each frame the mouse position is turned into a rotation direction. That
 * mapping uses the cursor offset from the screen centre, scaled by the current screen size, with a
 * dead zone around the centre. Screen size is re-read on every frame on every instance.
 */
using MLAPI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace Ixmetro.Game
{
    /// <summary>
    /// The Player is required on the same object, but the player field is only set through the
    /// inspector here.
    /// </summary>
    [RequireComponent(typeof(Player))]
    public class InputController : NetworkBehaviour
    {
        [SerializeField]
        private float movementSpeed = 1f;
        [SerializeField]
        private float turningSpeed = 1f;
        [SerializeField]
        [FormerlySerializedAs("_player")]
        private Player player;
        /// <summary>
        /// A fraction of half the screen size: 0.05 on a width of 1920 leaves 48 pixels on each
        /// side of the centre with no rotation.
        /// </summary>
        [SerializeField]
        private float deadZoneInPercentage = 0.05f;
        private float _resolutionHight = 1080;

        /// <summary>
        /// The setters take ints, store floats, and offer no getter. Update overwrites any value
        /// set here as soon as it differs from Screen.
        /// </summary>
        public int ResulutionHight { set => _resolutionHight = value; }

        private float _resolutionWhith = 1920;

        public int ResulutionoWhith { set => _resolutionWhith = value; }

        void Start()
        {
            _resolutionHight = Screen.height;
            _resolutionWhith = Screen.width;
        }

        private void Update()
        {
            // Only the local player's copy reads the mouse; the resolution check below runs on
            // every copy.
            if (IsLocalPlayer)
            {
                CurserLocation();

                MausClicks();
            }

            // Änderung Bildschirmauflösung
            if (_resolutionWhith != Screen.width || _resolutionHight != Screen.height)
            {
                _resolutionWhith = Screen.width;
                _resolutionHight = Screen.height;
            }
        }

        private Vector2 inputMovement;
        public void WASDorLeftJoyStick(InputAction.CallbackContext value)
        {
            // The stick's y axis becomes forward movement, negative for backward, and x becomes
            // sideward movement.
            inputMovement = value.ReadValue<Vector2>();
            player.ForwardMovement = inputMovement.y;
            player.SidewardMovement = inputMovement.x;
        }

        private float upDown;
        public void UpDown(InputAction.CallbackContext value)
        {
            upDown = value.ReadValue<float>();
            player.UpwardMovement = upDown;
        }

        void Move()
        {

        }

        public void Click()
        {
            Debug.Log("Click");
        }

        void MovePlayer()
        {
        }

        private Vector2 _gameViewCurser;
        private Vector3 _cursorPosition;
        /// <summary>
        /// Normalises the cursor so the centre is 0 and the edges are ±1. On 1920x1080, a cursor at
        /// (1440, 540) gives (0.5, 0); only x is outside the dead zone, so ShipRotation becomes
        /// (0.5, 0). Any axis at ±1 or beyond, meaning outside the game view, gives zero rotation,
        /// and each axis inside the dead zone is zeroed.
        /// </summary>
        void CurserLocation()
        {
            // üer mausposition
            _cursorPosition = Mouse.current.position.ReadValue();


            // umrechnung in prozent
            _gameViewCurser = new Vector2((_cursorPosition.x - (_resolutionWhith / 2)) / (_resolutionWhith / 2),
                                            (_cursorPosition.y - (_resolutionHight / 2)) / (_resolutionHight / 2));


            // wenn Maus im äußeren Bereich des bildschirmes ist (deadzone) und noch im spiel ist
            if ((Mathf.Abs(_gameViewCurser.x) > deadZoneInPercentage && Mathf.Abs(_gameViewCurser.x) < 1 && Mathf.Abs(_gameViewCurser.y) < 1)
                || (Mathf.Abs(_gameViewCurser.y) > deadZoneInPercentage && Mathf.Abs(_gameViewCurser.x) < 1 && Mathf.Abs(_gameViewCurser.y) < 1))
            {
                //x ausserhalb der dead zone, y auch außerhalb
                if (Mathf.Abs(_gameViewCurser.x) > deadZoneInPercentage && Mathf.Abs(_gameViewCurser.y) > deadZoneInPercentage)
                {
                    player.ShipRotation = _gameViewCurser;
                }
                // nur x ausserhalb
                else if (Mathf.Abs(_gameViewCurser.x) > deadZoneInPercentage)
                {
                    player.ShipRotation = new Vector2(_gameViewCurser.x, 0);

                }
                // nur y ausserhalb
                else if (Mathf.Abs(_gameViewCurser.y) > deadZoneInPercentage)
                {
                    player.ShipRotation = new Vector2(0, _gameViewCurser.y);
                }
            }
            // ansonsten beide null
            else
            {
                // Reached when both axes are within the dead zone or the cursor is outside the
                // view.
                player.ShipRotation = new Vector2(0, 0);
            }

        }

        void MausClicks()
        {

        }
    }
}
