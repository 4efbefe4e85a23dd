/*
 * Moves a background asteroid with parallax. pos holds its own drift, and each frame the camera
 * position times 1 - scroll is added to draw it. Drift normally follows a fixed velocity scaled by
 * the space manager's speeds; once space is kicked, it follows the manager's direction instead.
 * Leaving the view wraps the asteroid to the opposite edge, or destroys it when it is tower
 * debris.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using TMPro;

public class AsteroidBackground : MonoBehaviour
{
    private Vector2 pos;
    private Vector2 scrollPos;
    private Vector2 velocity;
    private Vector2 origPos;

    private float rotateSpeed;

    [SerializeField] private Vector2 scroll;
    [SerializeField] private LevelManager_Elevator level;
    [SerializeField] private bool isTowerDebris;
    [SerializeField] private SpaceManager space;
    private float speedBase;
    // Start is called before the first frame update
    void Start()
    {        
        // Drift heads down at 270 degrees plus a random spread, with speed proportional to
        // scroll.x, so layers with smaller scroll.x also drift slower; tower debris falls straight
        // down and spins at its own random rate.
        float angle = 270f +15f.Random();
        if (isTowerDebris)
        {
            angle = 270f;
        }

        speedBase = 0.005f;
        velocity = Geom.ToVectorDeg(speedBase * scroll.x, angle);

        pos = transform.position;
        origPos = pos;
        scrollPos = Vector2.zero;

        rotateSpeed = 0.5f * velocity.magnitude;
        if (velocity.x > 0)
        {
            rotateSpeed = -rotateSpeed;
        }

        if (isTowerDebris)
        {
            rotateSpeed = 0.03f.Slingr();
            transform.localEulerAngles = new Vector3(0, 0, 360f.Random());
        }
    }

    public void RevertPosition()
    {
        pos = origPos;
        transform.position = pos;
    }

    // Update is called once per frame
    void Update()
    {
        float t = level.manager.tStep;

        if (!space.isKicked)
        {
            pos += velocity * t * space.spacespeed * space.asteroidfieldspeed;
        }
        else
        {
            // In kicked mode velocity already includes t, so it is added to pos directly.
            velocity = Geom.ToVectorDeg(speedBase * 150 * t * space.speed * scroll.x, space.direction);

            pos += velocity;
        }

        Vector3 campos = Camera.main.transform.position;


        // scrollPos is the camera position times 1 - scroll: with scroll.x 0.25 and the camera at
        // x 8, scrollPos.x is 6, so the asteroid moves only 2 units on screen while the camera
        // moves 8.
        scrollPos.x = campos.x - campos.x * scroll.x;
        scrollPos.y = campos.y - campos.y * scroll.y;

        Vector2 fpos = scrollPos + pos;

        transform.position = fpos;

        if (isTowerDebris)
        {
            transform.localEulerAngles += new Vector3(0f, 0f, rotateSpeed * t);
        }
        else
        {
            transform.localEulerAngles += new Vector3(0f, 0f, (rotateSpeed * t)*space.spacespeed);
        }

        // Past 18 units sideways or 12 units vertically in its travel direction, pos is solved
        // back out of scrollPos so the asteroid reappears at the opposite edge with a random
        // offset along that edge.
        if (velocity.x > 0 && fpos.x > campos.x + 18f)
        {
            pos.x = campos.x - scrollPos.x - 18f;
            pos.y = campos.y - scrollPos.y + 10f.Slingr();
            OnReposition();
        }
        if (velocity.x < 0 && fpos.x < campos.x - 18f)
        {
            pos.x = campos.x - scrollPos.x + 18f;
            pos.y = campos.y - scrollPos.y + 10f.Slingr();
            OnReposition();
        }

        if (velocity.y > 0 && fpos.y > campos.y + 12f)
        {
            pos.x = campos.x - scrollPos.x + 12f.Slingr();
            pos.y = campos.y - scrollPos.y - 12f;
            OnReposition();

        }
        if (velocity.y < 0 && fpos.y < campos.y  - 12)
        {
            pos.x = campos.x - scrollPos.x + 12f.Slingr();
            pos.y = campos.y - scrollPos.y + 12f;
            OnReposition();
        }
    }

    /// <summary>
    /// Tower debris is destroyed rather than wrapped. Inside the asteroid field, the wrapped
    /// asteroid is instead placed 20 units left or right of the camera and 12 up or down, and aimed
    /// at a random point near the origin.
    /// </summary>
    private void OnReposition()
    {
        transform.localEulerAngles = Vector2.zero;
        if (isTowerDebris)
        {
            Destroy(gameObject);
        }
        if (space.EnteredAsteroidField)
        {
            Vector3 campos = Camera.main.transform.position;

            if (100f.Chance())
            {
                pos.x = campos.x - scrollPos.x + 20;
            }
            else
            {
                pos.x = campos.x - scrollPos.x - 20;
            }

            if (100f.Chance())
            {
                pos.y = campos.y - scrollPos.y - 12;
            }
            else
            {
                pos.y = campos.y - scrollPos.y + 12;
            }

            Vector2 posTarget = Geom.ToVectorDeg(10f.Random(), 360f.Random());
            velocity = Geom.ToVectorDeg(speedBase * scroll.x, Geom.DegAngle(pos, posTarget));
        }
    }
}
