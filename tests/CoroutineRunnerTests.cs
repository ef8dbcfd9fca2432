/*
 * Checks that a runner tied to a component works through its queued steps in order: actions, an
 * iterator and a delay each start only when the step before has ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoroutineRunnerTests
{
    class Owner : MonoBehaviour
    {
    }

    [Fact]
    public void StepsRunInOrderEachWaitingForTheOneBefore()
    {
        EngineHost.Reset();
        Owner owner = new GameObject("owner").AddComponent<Owner>();
        List<string> steps = new List<string>();
        float delayStart = 0f;

        new CoroutineRunner(owner)
            .Add(() => steps.Add("action"))
            .Add(Routine(steps))
            .Add(() => { steps.Add("after routine"); delayStart = Time.time; })
            .AddDelay(0.5f)
            .Add(() => steps.Add("after delay"))
            .RunCoroutine();

        // The first action and the routine up to its first yield run at once, before any frame
        // passes.
        Assert.Equal(new[] { "action", "routine" }, steps);
        TestScreen.Frames(3);
        // Three frames clear the routine's two yields and run the next action, while the
        // half-second delay still holds back the last step.
        Assert.Equal(new[] { "action", "routine", "routine 2", "after routine" }, steps);
        TestScreen.Until(() => steps.Count == 5);
        Assert.True(Time.time - delayStart >= 0.5f);
    }

    static IEnumerator Routine(List<string> steps)
    {
        steps.Add("routine");
        yield return null;
        yield return null;
        steps.Add("routine 2");
    }
}
