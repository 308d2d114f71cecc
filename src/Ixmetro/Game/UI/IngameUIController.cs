/*
 * In-game HUD for the locally followed player: a health bar fed by the player's life-point change
 * callback, a compass that rotates with the player's heading and shows markers for nearby ships,
 * and a torpedo reload bar. Assigning Target moves the health subscription to the new player.
 * Update then draws compass markers from TeamManager.ShipsList, creating and destroying them by
 * distance, while the TeamManager removal event clears markers of ships that leave the list. The
 * first instance becomes the static Instance.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ixmetro.Game.UI
{
public class IngameUIController : MonoBehaviour
{
    [Header("Healthbar")] [SerializeField] private Image _healthBar;
    [SerializeField] private TMP_Text _healthBarText;

    [Header("Compass")] [Space(10)] [SerializeField]
    private Image _compass;

    [SerializeField] private GameObject _compassTargetInstance;
    [SerializeField] private float _compassDistance;

    [Header("Torpedobar")] [Space(10)] [SerializeField]
    private Image _torpedoBar;

    [SerializeField] private TMP_Text _torpedoBarTextCurrent;
    [SerializeField] private TMP_Text _torpedoBarTextMaximum;

    [Header("Gunbar")] [SerializeField]
    private Image _gunBar;

    [SerializeField] private TMP_Text _gunBarTextCurrent;
    [SerializeField] private TMP_Text _gunBarTextMaximum;

    private Player _target;
    public Player Target
    {
        get => _target;
        // The new value must not be null: it is read immediately to fill the bar, e.g. 30 of 100
        // life points gives a fill of 0.3, and the handler is then attached to it.
        set
        {
            //Destroy Events of old Target
            if (_target != null)
            {      //null for initialisation
                _target.OnLifePointsChanged -= ChangeHealthbarAmount;
            }

            _target = value;
            _healthBar.fillAmount = Mathf.Clamp(_target.LifePoints / _target.StartLifePoints, 0, 1);
            _healthBarText.text = _target.LifePoints + " HP";
            _target.OnLifePointsChanged += ChangeHealthbarAmount;
        }
    }

    /// <summary>
    /// Converts world distance to compass units so a ship at exactly _compassDistance lands 150
    /// units from the compass centre; e.g. a distance of 300 gives 0.5.
    /// </summary>
    private float _positionMulitplier;



    public static IngameUIController Instance;
    /// <summary>
    /// Maps each ship currently shown on the compass to its marker, so markers are created once and
    /// reused each frame.
    /// </summary>
    private Dictionary<Ship, RectTransform> _targetedShips;
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second controller destroys its own object, leaving the first as Instance.
            Destroy(this.gameObject);
        }
    }

    void Start()
    {
        _positionMulitplier = 150 / _compassDistance;

        _targetedShips = new Dictionary<Ship, RectTransform>();
        TeamManager.OnElementRemoved += ShipListItemRemoved;
    }

    private void OnDestroy()
    {
        TeamManager.OnElementRemoved -= ShipListItemRemoved;
    }

    void Update()
    {
        if (_target is null)
        {
            return;
        }

        _compass.transform.rotation = Quaternion.Euler(0, 0, (this._target.transform.rotation.eulerAngles.y));

        foreach (Ship ship in TeamManager.ShipsList)
        {
            if (ship == _target)
            {
                continue;
            }

            if (Vector3.Distance(this._target.transform.position, ship.transform.position) <= _compassDistance)
            {
                if (!_targetedShips.ContainsKey(ship))
                {
                    var newCompassPoint = Instantiate(_compassTargetInstance, _compass.transform);
                    // Player ships get a blue-green marker, all other ships an orange one.
                    if (ship is Player)
                    {
                        newCompassPoint.GetComponent<Image>().color = new Color(0.042f, 0.713f, 0.768f);
                    }
                    else
                    {
                        newCompassPoint.GetComponent<Image>().color = new Color(0.968f, 0.576f, 0.117f);
                    }
                    _targetedShips.Add(ship, (RectTransform)newCompassPoint.transform);
                }

                var compassElement = _targetedShips[ship];
                Vector3 relativeDirectionVector = (ship.transform.position - Camera.main.transform.position);

                // Height is dropped and the flat offset scaled, then world x/z become the marker's
                // local x/y; e.g. a ship 200 units east of the camera with multiplier 0.5 sits 100
                // units right of centre.
                relativeDirectionVector.y = 0;
                relativeDirectionVector *= _positionMulitplier;
                compassElement.localPosition = new Vector3(relativeDirectionVector.x, relativeDirectionVector.z, 0);
            }
            else
            {
                // Ships that move out of range lose their marker here.
                if (_targetedShips.ContainsKey(ship))
                {
                    var compassElement = _targetedShips[ship];
                    _targetedShips.Remove(ship);
                    Destroy(compassElement.gameObject);
                }
            }
        }
    }

    private void ShipListItemRemoved(Ship ship)
    {
        if (_targetedShips.ContainsKey(ship))
        {
            var compassElement = _targetedShips[ship];
            _targetedShips.Remove(ship);
            Destroy(compassElement.gameObject);
        }
    }

    private void ChangeHealthbarAmount(float previousValue, float newValue)
    {
        _healthBar.fillAmount = Mathf.Clamp(newValue / _target.StartLifePoints, 0, 1);
        _healthBarText.text = newValue + " HP";
    }

    //Is called when a torpedo is shot, reloadtime must manually be calculated
    private Coroutine _torpedoRoutine;
    public void StartReloadTorpedoAnimation(float timeToPass)
    {
        _torpedoBarTextCurrent.text = "0";
        // Restarting cancels a reload still in progress so two coroutines never write the bar at
        // once.
        if (_torpedoRoutine != null)
        {
            StopCoroutine(this._torpedoRoutine);
        }
        _torpedoRoutine = this.StartCoroutine(TorpedoShooting(timeToPass));
    }

    private IEnumerator TorpedoShooting(float timeToPass)
    {
        float passedTime = 0;
        // Advances in 0.05 s steps, so a 1 s reload redraws the bar 20 times; the fill is forced
        // to 1 after the loop.
        while (passedTime < timeToPass )
        {
            _torpedoBar.fillAmount = Mathf.Clamp(passedTime / timeToPass,0,1);
            passedTime += 0.05f;
            yield return new WaitForSeconds(0.05f);
        }
        //Make sure that Player has it all loaded
        _torpedoBar.fillAmount = 1;
        _torpedoBarTextCurrent.text = "1";
    }
}
}
