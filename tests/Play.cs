using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts a scene through the host, as the example does, with the game's output captured.
/// </summary>
public class Play
{
    public readonly StringWriter log = new StringWriter();
    public readonly Host host;

    public Play(string scene)
    {
        Console.SetOut(log);
        host = new Host(log);
        host.Start(scene);
    }

    public Play Seconds(float seconds, string script = "")
    {
        var events = InputScript.Parse(script);
        events.ForEach(e => e.time += host.Time);
        host.Run(events, host.Time + seconds);
        return this;
    }

    public T Spawn<T>(string prefab, float du, float v = 0.5f) where T : ParametricTransform
    {
        var p = host.scenes.prefabs[prefab].GetComponent<T>();
        float u = Jack.Inst.u + du;
        return SpawnMgr.Inst.SpawnObject(p, Jack.Inst.spline, new ParametricCoords(u, v, Jack.Inst.spline.GetRadiusAt(u)));
    }

    /// <summary>
    /// Where text first stands in the log after from; fails when it is missing.
    /// </summary>
    public static int At(string log, string text, int from = 0)
    {
        int i = log.IndexOf(text, from);
        Assert.True(i >= 0, "missing: " + text + "\n" + log);
        return i;
    }

    public void NoExceptions()
    {
        Assert.True(EngineLoop.exceptionCount == 0, log.ToString());
    }
}
