/*
 * Drives a looping particle sprite. Awake starts one of two animations at a random point, with a
 * random speed and mirroring. End moves the sprite to a random spot near its starting position,
 * swaps to the other animation and re-randomizes speed and mirroring.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using TMPro;

public class AntiGlowParticle : MonoBehaviour
{
    private Vector2 pos;
    [SerializeField] private bool reverse;
    [SerializeField] private SpriteRenderer render;
    [SerializeField] private Animator anim;
    private void Awake()
    {
        pos = transform.localPosition;
        anim.speed = 0.8f + 0.5f.Random();
        render.flipX = 100f.Random() < 50f;

        if (reverse)
        {
            anim.Play("antiGlowParticleB", 0, 1f.Random());
        }
        else
        {
            anim.Play("antiGlowParticleA", 0, 1f.Random());
        }
    }
    private void Update()
    {

    }

    private void End()
    {
        // Offsets from the position saved in Awake, not the current one, so repeated calls don't
        // pile up drift.
        transform.localPosition = pos + Geom.ToVectorDeg(0.1f.Random(), 360f.Random());
        reverse = !reverse;
        if(!reverse)
        {
            anim.Play("antiGlowParticleA", 0, 0f);
        }
        else
        {
            anim.Play("antiGlowParticleB", 0, 0f);
        }
        render.flipX = 100f.Random() < 50f;
        anim.speed = 0.8f + 0.5f.Random();
    }
}
