using System.Collections.Generic;
using UnityEngine;
using Ixmetro.Game;

/// <summary>
/// Spawns copies of one chosen prefab at every offset in spawnPosisitons each time a Player touches
/// the box collider.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class SpownArea : MonoBehaviour
{
    //---------------------------------------------
    // variables
    //---------------------------------------------

    //objectArray: holds the array of spawnable objects
    [SerializeField] private GameObject[] objectArray;
    /// <summary>
    /// getRandom is checked first and wins over getSpecific.
    /// </summary>
    [SerializeField] private bool getRandom;
    //getSpecific is true for default and can only be changed if array has only one element
    //if check is true the indexOfGameObjectInArray will be spawned
    [SerializeField] private bool getSpecific = true;
    /// <summary>
    /// Must be a valid index into objectArray whenever getSpecific is used.
    /// </summary>
    [SerializeField] private int indexOfSpecific;
    private List<GameObject> spawnedObjects = new List<GameObject>();

    //Specification for spawning EnemyShips
    [Header("If spawned object is only an Enemy ship")]
    //determines if spawned ships are enemy ships
    [Tooltip("Set true if only the same enemy ship is spawned")]
    [SerializeField] private bool isEnemyShip = true;
    //set speed chances before spawning
    [Tooltip("turns slower if number is higher")]
    [SerializeField] private float rotationSpeedOfES = 150;
    /// <summary>
    /// These ES values are copied onto each spawned EnemyShipOne only when isEnemyShip is set.
    /// </summary>
    [SerializeField] private float forwordSpeedOfES = 0.01f;
    [SerializeField] private float detectionDistanceOfES = 30;
    [SerializeField] private float shootingDistanceOfES = 20;
    [SerializeField] private float stopDistanceOfES = 10;

    //offset: Each position is a child in the scene. so the position is calculated with the parent position
    [Tooltip("positions ar the offset to the origin/ in local space")]
    [SerializeField] private Vector3[] spawnPosisitons;
    private BoxCollider collieder;
    //---------------------------------------------
    // Functions
    //---------------------------------------------
    void Start()
    {
        // With exactly one prefab, selection is forced to index 0 whatever the Inspector says.
        if (objectArray.Length < 2  && objectArray.Length != 0)
        {
            getRandom = false;
            getSpecific = true;
            indexOfSpecific = 0;
        }
        else if(objectArray.Length == 0)
        {
            // An empty array is only logged, not corrected.
            Debug.LogError("objectArray is empty. Needs one or more sample objects");
        }
        collieder = GetComponent<BoxCollider>();
    }

    void Update()
    {

      
    }

    /// <summary>
    /// Spawns an object of the specified array in a list of distances to the objects origin point
    /// </summary>
    void SpawnObjects()
    {
        GameObject _obj;
        if (getRandom) // if getRandom bool is true 
        {
            // The upper bound is exclusive for ints, so every element can be chosen.
            _obj = objectArray[Random.Range(0, objectArray.Length)]; // get random element from array
        }
        else if (getSpecific)// if getSpecific bool is true  
        {
            _obj = objectArray[indexOfSpecific]; // take object at that index

        }
        else // else get first object
        {
            _obj = objectArray[0];
        }

        // One instance per offset, and no instances if there are no offsets. Every touch spawns
        // the full set again: 3 offsets touched twice give 6 objects.
        for (int i = 0; i < spawnPosisitons.Length; i++)
        {
            // tmp works out to minus the offset, so an offset of (0,0,5) draws the debug ray
            // toward (0,0,-5) from the area origin.
            Vector3 tmp = transform.position - (transform.position + spawnPosisitons[i]);
            Debug.DrawRay(transform.position,tmp);
            // Offsets are added along world axes and are not rotated with the area; every instance
            // takes the area's rotation.
            GameObject spawned = Instantiate(_obj, transform.position + spawnPosisitons[i], transform.rotation);
            spawnedObjects.Add(spawned);

            // The component is checked on the prefab but its settings are written on the instance.
            if (_obj.GetComponent<EnemyShipOne>() != null && (isEnemyShip == true))
            {
                spawned.GetComponent<EnemyShipOne>().Speed = forwordSpeedOfES;
                spawned.GetComponent<EnemyShipOne>().RotationSpeed = rotationSpeedOfES;
                spawned.GetComponent<EnemyShipOne>().DetectionDistance = detectionDistanceOfES;
                spawned.GetComponent<EnemyShipOne>().ShootingDistance = shootingDistanceOfES;
                spawned.GetComponent<EnemyShipOne>().StopDistance = stopDistanceOfES;
            }
        }
    }

    void OnCollisionEnter(Collision other)
    {
        Debug.Log("gollision");
        if (other.gameObject.GetComponent<Player>() != null)
        {
            SpawnObjects();
        }
    }

    /// <summary>
    /// Entering the collider also spawns when it is set as a trigger, which does not raise
    /// OnCollisionEnter.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        Debug.Log("gollision");
        if (other.gameObject.GetComponent<Player>() != null)
        {
            SpawnObjects();
        }
    }
}
