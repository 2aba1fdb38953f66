/*
 * Counts a round's seconds down each frame after Init; IsFinished turns true once time runs out,
 * while Pause holds the count and Stop ends it without finishing.
 */
using UnityEngine;
using TMPro;

// counts down the seconds of a round.
public class TimerController : MonoBehaviour
{
    public TMP_Text timerText;

    private float timeLeft;
    private bool paused;
    private bool running;
    private bool finished;

    public void Init(int seconds, bool paused)
    {
        timeLeft = seconds;
        this.paused = paused;
        running = true;
        finished = false;
        UpdateDisplay();
    }

    void Update()
    {
        if (!running || paused) return;

        timeLeft -= Time.deltaTime;
        // Clamped at zero so the display never goes negative.
        if (timeLeft <= 0)
        {
            timeLeft = 0;
            running = false;
            finished = true;
        }
        UpdateDisplay();
    }

    public void Pause(bool paused)
    {
        this.paused = paused;
    }

    public void Stop()
    {
        running = false;
        finished = false;
    }

    public void UpdateDisplay()
    {
        // Rounds up, so 0.3 seconds left shows as 1.
        timerText.text = string.Format("{0} seconds left", Mathf.CeilToInt(timeLeft));
    }

    public bool IsFinished()
    {
        return finished;
    }
}
