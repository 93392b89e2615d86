/*
 * Gives a player's press instant feedback on this sprite. Each PressReceived from the hub picks a
 * random bright colour and restarts a pop that shrinks the sprite from popScale times its starting
 * size back to that size over popSeconds.
 */
using System.Collections;
using UnityEngine;

/// <summary>Makes a player's PRESS visible: on button-down, at that client — the hub's action never returns.</summary>
[RequireComponent(typeof(SpriteRenderer))]
public class PressFeedback : MonoBehaviour
{
    [SerializeField] private HubClient hubClient;
    [SerializeField] private float popScale = 1.3f;
    [SerializeField] private float popSeconds = 0.15f;

    private SpriteRenderer spriteRenderer;
    private Vector3 baseScale;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        baseScale = transform.localScale;
    }

    private void OnEnable() => hubClient.PressReceived += OnPress;

    private void OnDisable() => hubClient.PressReceived -= OnPress;

    private void OnPress(string sender)
    {
        spriteRenderer.color = Random.ColorHSV(0f, 1f, 0.6f, 1f, 0.8f, 1f);  // a new random colour
        // Stopping any running pop first makes rapid presses restart it, rather than leaving two
        // pops fighting over the scale.
        StopAllCoroutines();
        StartCoroutine(Pop());
    }

    private IEnumerator Pop()
    {
        for (float t = 0; t < popSeconds; t += Time.deltaTime)
        {
            transform.localScale = baseScale * Mathf.Lerp(popScale, 1f, t / popSeconds);
            yield return null;
        }
        transform.localScale = baseScale;
    }
}
