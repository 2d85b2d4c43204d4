using UnityEngine;

public class SwarmCenter : MonoBehaviour {

    public float speed;

    // Use this for initialization
    void Start () {
        // A random starting yaw keeps separate instances from turning in step.
        transform.Rotate(new Vector3(0, Random.Range(0f, 360f), 0));
	}
	
	// Update is called once per frame
	void Update () {
        // speed is in degrees per second around the local Y axis, and a negative value turns the
        // other way.
        transform.Rotate(new Vector3(0, speed * Time.deltaTime, 0));
    }
}
