/*
 * Adds up the time spent in consecutive frames below MinimumFramerate; once that streak passes
 * MaximumDurationInSeconds it resets and calls Trigger, and any faster frame clears it.
 */
using UnityEngine;

public class FramerateMonitor : UserReportingMonitor {
  private float duration;
  public float MaximumDurationInSeconds;
  public float MinimumFramerate;
  
  public FramerateMonitor()
  {
    this.MaximumDurationInSeconds = 10f;
    this.MinimumFramerate = 15f;
  }

  private void Update()
  {
    float deltaTime = Time.deltaTime;
    if (1f / deltaTime < this.MinimumFramerate)
      this.duration += deltaTime;
    else
      this.duration = 0.0f;
    if (this.duration <= this.MaximumDurationInSeconds)
      return;
    this.duration = 0.0f;
    this.Trigger();
  }
}
