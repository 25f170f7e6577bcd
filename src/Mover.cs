/*
 * Eases the object between its start position and that position plus Offset, pausing StayTime
 * seconds at each end. FixedUpdate moves it a LerpSpeed fraction of the remaining distance per
 * step, switches target once within 0.01 units and records when the pause began.
 */
using UnityEngine;

public class Mover : MonoBehaviour {
    public float LerpSpeed;
    public float StayTime;
    public Vector3 Offset = new Vector3();
    private Vector3 Home;
    private bool Going = true;
    private bool Still;
    private float lastStill;

    // Use this for initialization
    void Start()
    {
        Home = transform.position;
    }

    void OnEnable()
    {
        Home = transform.position;
    }

    void OnDisable()
    {
        // Snaps back home so the next enable records the same start.
        transform.position = Home;
    }

    void FixedUpdate()
    {
        if (Still)
        {
            if (Time.time - lastStill > StayTime)
            {
                Still = false;
            }
            else {
                return;
            }
        }
        if (Going)
        {
            // With LerpSpeed 0.1, a 1-unit gap shrinks to 0.9, then 0.81.
            transform.position = Vector3.Lerp(transform.position, Home + Offset, LerpSpeed);
            if (Vector3.Distance(transform.position, Home + Offset) < .01f)
            {
                Going = false;
                Still = true;
                lastStill = Time.time;
            }
        }
        else {
            transform.position = Vector3.Lerp(transform.position, Home, LerpSpeed);
            if (Vector3.Distance(transform.position, Home) < .01f)
            {
                Going = true;
                Still = true;
                lastStill = Time.time;
            }
        }
    }
}
