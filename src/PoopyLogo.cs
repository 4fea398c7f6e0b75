/*
 * Makes the logo breathe: x and y scales swing ±0.05 around 0.8, a quarter cycle apart.
 */
using UnityEngine;

public class PoopyLogo : MonoBehaviour
{
    public GameObject Ball;
    public GameObject Shadow;

    public void Start()
    {
    
    }

    public void Update()
    {
        float scaleX = 0.8f + 0.05f*Mathf.Cos(10f*Time.time);
        float scaleY = 0.8f + 0.05f*Mathf.Sin(10f*Time.time);

        transform.localScale = new Vector3(scaleX, scaleY, 1f);
    }
}
