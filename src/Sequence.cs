using System;
using System.Collections.Generic;

/// <summary>
/// Runs tweens and actions one after another: each step starts when the steps before it are done.
/// The tweens given are already created, so Run holds each back by the length of what comes before
/// it; a group of tweens runs side by side and lasts as long as its longest. A tween's own
/// onComplete is kept.
/// </summary>
public class Sequence
{
    private List<object> _steps = new List<object>();

    public void PushBack(LTDescr tween)
    {
        _steps.Add(new LTDescr[] { tween });
    }

    public void PushBack(LTDescr[] tweens)
    {
        _steps.Add(tweens);
    }

    public void PushBack(Action action)
    {
        _steps.Add(action);
    }

    public void Run()
    {
        float start = 0;
        foreach (object step in _steps)
        {
            if (step is Action)
            {
                LeanTween.delayedCall(start, (Action)step);
                continue;
            }
            float end = start;
            foreach (LTDescr tween in (LTDescr[])step)
            {
                tween.setDelay(start + tween.delay);
                end = Math.Max(end, tween.delay + tween.time);
            }
            start = end;
        }
        _steps.Clear();
    }

    public void RunActions(params LTDescr[] tweens)
    {
        foreach (LTDescr tween in tweens)
        {
            PushBack(tween);
        }
        Run();
    }
}
