/*
 * Each frame, copies PlayerAttackInput's cooldown fill value into a filled UI Image. When no input
 * component is assigned, it searches the scene for one.
 */
using EvroDor.Player;
using UnityEngine;
using UnityEngine.UI;

namespace EvroDor.UI
{
    /// <summary>
    /// Attack cooldown HUD driven by PlayerAttackInput.
    /// Attach to an Image (set Image Type to Filled).
    /// </summary>
    [RequireComponent(typeof(Image))]
    public sealed class AttackCooldownUI : MonoBehaviour
    {
        [SerializeField] private PlayerAttackInput _attackInput;
        [SerializeField] private Image _image;

        private void Awake()
        {
            if (_image == null)
            {
                _image = GetComponent<Image>();
            }

            if (_attackInput == null)
            {
                // FindObjectOfType picks one active instance; which one is unspecified if several
                // exist.
                _attackInput = FindObjectOfType<PlayerAttackInput>();
            }
        }

        private void Update()
        {
            if (_image == null || _attackInput == null)
            {
                return;
            }

            // Images not set to Filled are left untouched, since fillAmount has no visible effect
            // on other image types.
            if (_image.type != Image.Type.Filled)
            {
                return;
            }

            _image.fillAmount = _attackInput.CooldownFillAmount;
        }
    }
}
