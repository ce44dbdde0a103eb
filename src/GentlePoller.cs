using Ralbevel;
using System;

//
// GentlePoller helps you poll a resource. Successive attempts are spaced more and more apart if they fail and reset to small intervals if they succeed.
//
// The polling begins immediately after the Start() method, so you should set it up before you start polling.
//
public class GentlePoller
{
    private readonly Func<CoroutineTask> actionStarter;
    private readonly double minDelay;
    private readonly double maxDelay;
    private readonly double delayMultiplier;
    private readonly double jitterFraction;
    private readonly System.Random rng;

    private long timesStarted;
    private double prevDelay;
    private CoroutineTask currentAction;
    private Action interruptCurrentWait;

    private const double defaultDelayMultiplier = 1.3;
    private const double defaultJitterFraction = 0.05;

    public GentlePoller(Func<CoroutineTask> actionStarter, double minDelay, double maxDelay) :
        this(actionStarter, minDelay, maxDelay, defaultDelayMultiplier, defaultJitterFraction)
    {
    }

    // actionStarter: this function will be called repeatedly and the leftover delay after the task list will be slept on.
    // minDelay: the minimum delay between actions in seconds
    // maxDelay: the maximum delay between actions in seconds
    // delayMultiplier: delay multiplier for successive actions, > 1.0
    // jitterFraction: max jitter as a fraction of minDelay
    public GentlePoller(Func<CoroutineTask> actionStarter, double minDelay, double maxDelay, double delayMultiplier, double jitterFraction)
    {
        if(delayMultiplier <= 1.0)
        {
            throw new ArgumentException("delayMultiplier must be strictly greater than one");
        }

        this.actionStarter = actionStarter;
        this.minDelay = minDelay;
        this.maxDelay = maxDelay;
        this.delayMultiplier = delayMultiplier;
        this.jitterFraction = jitterFraction;
        this.rng = new System.Random();

        isStarted = false;
        timesStarted = 0;
        prevDelay = minDelay;
        currentAction = CoroutineTask.Successful();
        interruptCurrentWait = () => { };
    }

    public bool isStarted
    {
        get;
        private set;
    }

    public void Start()
    {
        Start(true);
    }

    public void WaitAndStart()
    {
        Start(false);
    }

    private void Start(bool skipInitialWait)
    {
        if(isStarted)
        {
            return;
        }
        isStarted = true;
        timesStarted++;
        prevDelay = minDelay;
        SetUpActionLoop(skipInitialWait);
    }

    private System.Collections.Generic.List<Ralbevel.Promise> stopPromises = new System.Collections.Generic.List<Ralbevel.Promise>();

    // Stop() returns immediately, actions current frame might still be starting.
    public CoroutineTask Stop()
    {
        isStarted = false;
        interruptCurrentWait();
        if(currentAction.hasCompleted)
        {
            return CoroutineTask.Successful();
        }
        var promise = new Promise();
        stopPromises.Add(promise);
        return promise.task;
    }

    // Interrupts the current wait and returns the current action.
    public CoroutineTask SkipWaiting()
    {
        CoroutineTask actionToWaitFor = currentAction;
        interruptCurrentWait();
        return actionToWaitFor;
    }

    private void SetUpActionLoop(bool skipNextWait)
    {
        var startCycle = timesStarted;

        currentAction.WhenComplete(
            () => WhenSingleActionComplete(startCycle, true, skipNextWait),
            (_) => WhenSingleActionComplete(startCycle, false, skipNextWait)
        );
    }

    private void WhenSingleActionComplete(long startCycle, bool successful, bool skipNextWait)
    {
        if(timesStarted != startCycle)
        {
            return;
        }

        double delay =
            successful ? minDelay : ClampDouble(prevDelay * delayMultiplier, minDelay, maxDelay);
        double jitteredDelay = delay + jitterFraction * minDelay * (rng.NextDouble() - 0.5);
        prevDelay = jitteredDelay;

        // It also possible start() got called twice in a row, and there are two actions already after the delay
        // In this case, we want the second start to be a no-op.
        if(isStarted)
        {
            if(skipNextWait)
            {
                currentAction = StartAction();
            }
            else
            {
                currentAction = CoroutineTask.InterruptableRealTimeDelay(jitteredDelay, out interruptCurrentWait)
                    .AndThenAsync(() => {
                        if(isStarted && timesStarted == startCycle)
                        {
                            return StartAction();
                        }
                        else
                        {
                            return CoroutineTask.Successful();
                        }
                    });
            }
            SetUpActionLoop(false);
        }
        else
        {
            foreach(Promise promise in stopPromises)
            {
                promise.Fulfill();
            }
            stopPromises.Clear();
        }
    }

    private CoroutineTask StartAction()
    {
        return CoroutineTask.FromFactory(actionStarter);
    }

    private static double ClampDouble(double value, double min, double max)
    {
        if(value < min)
        {
            return min;
        }
        if(value > max)
        {
            return max;
        }
        return value;
    }
}
