using UnityEngine;

public class PoopyLogo : MonoBehaviour
{
    public GameObject Ball;
    public GameObject Shadow;

    // Use this for initialization
    public void Start ()
    {
	}
	
	// Update is called once per frame
	public void Update ()
    {
        // Sine and cosine are a quarter cycle apart, so width and height pulse between 0.75 and
        // 0.85 in turn, about 1.6 times a second.
        float widthScale = 0.8f + 0.05f * Mathf.Cos(10 * Time.time);
        float heightScale = 0.8f + 0.05f * Mathf.Sin(10 * Time.time);
        transform.localScale = new Vector3(widthScale, heightScale, 1);
    }
}
