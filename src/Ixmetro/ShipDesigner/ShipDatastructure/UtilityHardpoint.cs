/*
 * Pairs a Utility with a position and rotation, all private and without accessors.
 */
using UnityEngine;

namespace Ixmetro.ShipDesigner.ShipDatastructure
{
    public class UtilityHardpoint
    {
        private Utility connectedUtility;
        private Vector3 position;
        private Quaternion rotation;
    }
}
