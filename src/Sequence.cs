using System;

/// <summary>
/// Runs tweens and actions one after another.
/// </summary>
public class Sequence
{
    public void PushBack(LTDescr tween)
    {
        throw new NotImplementedException();
    }

    public void PushBack(LTDescr[] tweens)
    {
        throw new NotImplementedException();
    }

    public void PushBack(Action action)
    {
        throw new NotImplementedException();
    }

    public void Run()
    {
        throw new NotImplementedException();
    }

    public void RunActions(params LTDescr[] tweens)
    {
        throw new NotImplementedException();
    }
}
