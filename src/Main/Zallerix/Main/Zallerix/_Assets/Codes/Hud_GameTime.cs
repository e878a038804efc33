/*
 * Shows the remaining battle time on a UILabel each frame, computed from the simulation's frame
 * count and the maximum game duration.
 */
using UnityEngine;

public class Hud_GameTime : MonoBehaviour
{
    private UILabel label;

    void Awake()
    {
        label = GetComponent<UILabel>();
        label.text = string.Empty;
    }

    void Update()
    {
        GameManager gm = GameManager.Instance;
        if (gm != null)
        {
            Common.Simulation sim = gm.GetSimulation();
            if (sim != null)
            {
                int frame = sim.GetFrame();
                float totalSeconds = sim.globals.Get("MAX_GAME_DURATION_SECONDS");

                // Remaining seconds are the maximum duration minus elapsed frames times the fixed
                // step, clamped at zero.
                float timeSeconds = totalSeconds - (frame * Common.Simulation.FIXED_DELTA);
                if (timeSeconds < 0f)
                {
                    timeSeconds = 0f;
                }

                int minutes = (int)timeSeconds / 60;
                int seconds = (int)(timeSeconds - (minutes * 60));

                // Minutes appear only when nonzero; for example, 125.7 s gives "2:05" and 42.3 s
                // gives "42".
                label.text = (minutes > 0 ? minutes + ":" : string.Empty) + seconds.ToString("D2");
            }
        }
    }
}
