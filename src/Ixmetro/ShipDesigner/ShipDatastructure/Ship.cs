/*
 * Empty class in the ship designer data structure; it has no members.
 */
using UnityEngine;

namespace Ixmetro.ShipDesigner.ShipDatastructure
{
    public class Ship
    {

    }
}
