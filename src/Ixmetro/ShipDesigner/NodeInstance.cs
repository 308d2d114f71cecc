/*
 * Names each node object on Awake with a running number.
 */
using UnityEngine;

namespace Ixmetro.ShipDesigner
{
    public class NodeInstance : MonoBehaviour
    {
        public HardModuleInstance frontModule;
        public HardModuleInstance backModule;
        private static int counter = 0;
        public int __name;
        public void Awake()
        {
            // The static counter is shared and never reset, so the first node gets 0 and the next
            // 1.
            __name = counter;
            counter++;
            name = __name.ToString();   
        }
    }
}
