/*
 * Pairs a Weapon with a position and rotation, all private and without accessors.
 */
using UnityEngine;

namespace Ixmetro.ShipDesigner.ShipDatastructure
{
    public class WeaponHardpoint
    {
        private Weapon connectedWeapon;
        private Vector3 position;
        private Quaternion rotation;
    }
}
