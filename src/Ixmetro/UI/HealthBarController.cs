using Ixmetro.Game;
using UnityEngine;

namespace Ixmetro.UI
{
public class HealthBarController : MonoBehaviour
{
    public static HealthBarController Instance;

    [SerializeField] private GameObject _healthBarPrefab;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    public HealthBar addNewHealthBar(IDamageable target)
    {
        HealthBar healthBar = Instantiate(_healthBarPrefab, transform).GetComponent<HealthBar>();
        healthBar.Target = target;
        return healthBar;
    }
}
}
