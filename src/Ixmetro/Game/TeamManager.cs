/*
 * Static registry of all ships, with events raised after a ship is added or removed so other
 * components can react.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixmetro.Game
{
    public class TeamManager
    {
        public static LinkedList<Ship> ShipsList = new LinkedList<Ship>(); 
        public delegate void ShipListHandler(Ship ship);
        public static event ShipListHandler OnElementAdded;
        public static event ShipListHandler OnElementRemoved;
        public static void AddShip(Ship ship)
        {
            if (ship is null)
            {
                return;
            }
            // There is no duplicate check, so adding the same ship twice lists it twice.
            ShipsList.AddLast(ship);
            OnElementAdded?.Invoke(ship);
        }

        public static void RemoveShip(Ship ship)
        {
            if (ship is null)
            {
                return;
            }else if(!ShipsList.Contains(ship))
            {
                return;
            }
            // Removes only the first matching entry; the event fires only when something was
            // actually removed.
            ShipsList.Remove(ship);
            OnElementRemoved?.Invoke(ship);
        }
    }
}
