/*
 * Simulates a vertical bounce. FixedUpdate integrates gravity, plus a spring force while below
 * ground, into vel and py. Update places the transform at py, never below ground, and turns how
 * far py has sunk into a negative MegaStretch amount.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BallBounce : MonoBehaviour
{
    public float ground;
    public float vel;
    public float radius = 1.0f;
    public float spring = 10.0f;
    public float py    = 1.0f;
    public float mass  = 1.0f;
    MegaStretch			mod;
    MegaModifyObject	modobj;
    public float timescale = 1.0f;

    void FixedUpdate()
    {
        float t = Time.fixedDeltaTime * timescale;
        float acc = -9.81f;
        if (py < ground)
		{
            // The spring push grows with depth below ground; e.g. spring 10, depth 0.5, mass 1
            // adds 5 to the -9.81 gravity.
            acc += spring * (ground - py) / mass;
		}
        vel += acc * t;
        py += vel * t;
    }

    void Update()
    {
        if (!mod)
        {
            mod = GetComponent<MegaStretch>();
            modobj = GetComponent<MegaModifyObject>();
        }

        if (mod)
        {
            Vector3 p = transform.position;
            float diff = py - ground;

            if (diff > 0.0f)
            {
                diff = 0.0f;
            }

            float t = py;

            if (t < ground)
            {
                t = ground;
            }

            // The old amount is checked before it is overwritten, so the modifier object is
            // disabled only once a zero squash has already been applied.
            if (mod.amount == 0.0f && diff == 0.0f)
            {
                modobj.enabled = false;
            }
            else
            {
                modobj.enabled = true;
            }
            mod.amount = diff / radius;

            p.y = t;
            transform.position = p;
        }
    }
}
