using Ixmetro.ShipDesigner.ShipDatastructure;
using UnityEngine;

namespace Ixmetro.ShipDesigner
{
    public class HardModuleInstance : MonoBehaviour
    {
        public HardModule linkedHardModule;
        public NodeInstance frontNode;
        public NodeInstance backNode;
        private static int counter = 0;
        private static string[] strings = new string[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O" };
        public string __name;
        public void Awake()
        {
            // The counter is static, shared by all instances and never reset, so the first created
            // is named A, the next B, and after O the names start at A again.
            __name = strings[counter % strings.Length];
            counter++;
            name = __name;          
        }
    }
}
