/*
 * Draws a target's life as a fill bar that turns to face the camera each frame. Setting Target
 * subscribes ChangeHealthbarAmount to the target's life change event, so the bar tracks damage;
 * replacing the target and OnDestroy unsubscribe it. IsFriendly picks the blue or red image and
 * copies the current fill over, so later updates land on the bar being shown.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixmetro.Game;
public class HealthBar : MonoBehaviour
{ 
  private IDamageable _target;
  
  [SerializeField]
  private Image _barBlue;
    [SerializeField]
  private Image _barRed;
  [SerializeField]
  private Image _bar;
  public bool IsFriendly
        {
            set
            {
            if (value) {
                _barBlue.gameObject.SetActive(true);
                _barBlue.fillAmount = _bar.fillAmount;
                _bar = _barBlue;
                _barRed.gameObject.SetActive(false);
            
            }
            else
            {
                _barRed.gameObject.SetActive(true);
                _barRed.fillAmount = _bar.fillAmount;
                _bar = _barRed;
                _barBlue.gameObject.SetActive(false);
            }
            }
        }
  
  public IDamageable Target
  {
    get => _target;
    set
    {
      if (_target != null)
        _target.OnLifePointsChanged -= ChangeHealthbarAmount;

      _target = value;
      // Fill is life over start life, clamped so that overheal or negative life stays within 0 to
      // 1.
      _bar.fillAmount = Mathf.Clamp(_target.LifePoints/_target.StartLifePoints, 0.0f, 1.0f);
      _target.OnLifePointsChanged += ChangeHealthbarAmount;
    }
  }

  void OnDestroy()
  {
    if (_target != null)
      _target.OnLifePointsChanged -= ChangeHealthbarAmount;
  }

  void ChangeHealthbarAmount(float previousValue, float newValue)
  {
    _bar.fillAmount = Mathf.Clamp(newValue/_target.StartLifePoints , 0.0f, 1.0f);
  }


  void Update()
  {

    transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward, Camera.main.transform.rotation * Vector3.up);
  }
}
