/*
 * Has Factory load the hard and soft module files from JSON when the startup object awakes.
 */
using Ixmetro.ShipDesigner.ShipDatastructure;
using UnityEngine;

namespace Ixmetro
{
    public class Startup : MonoBehaviour
    {
        private void Awake()
        {
            Factory.LoadHardModules("hardModules.json");
            Factory.LoadSoftModules("softModules.json");
        }

        private void Start()
        {

        }
    }
}
