/*
 * Animates a short line that fades in and out, grows, and drifts with decaying velocity, then
 * destroys itself. Init must supply the GameManager before Update runs, because Update reads its
 * time factor. Place sets the starting velocity and makes the line transparent.
 */
using UnityEngine;
using Shapes;

public class LaserLine : MonoBehaviour
{
    private float factor;
    public Vector2 pos;
    private float factorPerStep;
    public Vector2 velocity;
    public Vector2 friction;
    public Line line;
    private GameManager manager;
    private float scaleFactor = 1f;

    public void Init (GameManager manager)
    {
        this.manager = manager;
    }
    private void Awake()
    {

        // Per-instance length multiplier, kept in the field and combined with the growth curve
        // every frame.
        scaleFactor = 1f + 2f.Random();
        line.Start = new Vector3(-0.25f * scaleFactor, 0f);
        line.End = new Vector3(0.25f * scaleFactor, 0f);
    }
    // Use this for initialization
    public void Start()
    {

        pos = transform.localPosition;
        factorPerStep = UnityEngine.Random.Range(0.075f, 0.15f);
    }
    // Update is called once per frame
    public void Update()
    {
        float timeFactor = manager.GetTimeFactor() * Time.timeScale;
        factor += factorPerStep * timeFactor;
        line.Color = new Color(1f, 1f, 1f, 0.5f * factor.EaseInOut());
        // Destroy is deferred to the end of the frame, so the rest of this Update still runs.
        // Example: at 0.1 per scaled step the line lasts 20 steps.
        if (factor >= 2f)
            Destroy(gameObject);

        // This local shadows the field; the field is reached through this.scaleFactor below.
        float scaleFactor = factor * factor.EaseInOut();
        line.Start = new Vector3(-0.25f * this.scaleFactor * scaleFactor, 0f);
        line.End = new Vector3(0.25f * this.scaleFactor * scaleFactor, 0f);

        // Each axis moves toward zero by its own friction per step, independently of the other.
        velocity.x = velocity.x.StepTowards(friction.x * timeFactor, 0f);
        velocity.y = velocity.y.StepTowards(friction.y * timeFactor, 0f);
        pos += velocity * scaleFactor * timeFactor;
        transform.localPosition = pos;
    }
    public void Place(Vector2 velocity, float angle)
    {
        this.velocity = velocity;
        line.Color = new Color(1f, 1f, 1f, 0f);
    }
}
