using UnityEngine;

namespace Ixmetro.ShipDesigner.ShipDatastructure
{
    public class DesignerShip
    {

        /// <summary>
        /// This is the starting point for the "greater then tree" of SoftModules.<br/>
        /// To create a ship a Hard Module (H-M) should be instanciated and stored in this variable.<br/>
        /// The H-M automaticlay provides a 2 dimensional aray to Soft Modules with soft ModuleNodes <br/>
        /// This is the storage for all the H-Ms connected to each other in a row (keep in mind every moodule can only have etwo connections) <br/>
        /// </summary>
        public HardModuleInstance firstHardModule;
    }
}
