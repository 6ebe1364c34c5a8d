/// <summary>
/// Shared state of one combo: which members (by comboIndex) are complete, and how many
/// requirements (members plus added ones) are still unsatisfied.
/// </summary>
public class ComboCounter
{
    /// <summary>
    /// Number of indexed members; the combo is complete when bits 0..comboTotal-1 are set.
    /// </summary>
    public int comboTotal;

    /// <summary>
    /// Bit i set when member i is complete; -1 (every bit) marks a failed combo, which is never
    /// complete.
    /// </summary>
    public int comboMask;

    /// <summary>
    /// Last spawned member, so the next one can be chained after it.
    /// </summary>
    public ParametricTransform tail;

    private int mAddedRequirements;
    private int mSatisfiedRequirements;

    public void Reset()
    {
        comboMask = 0;
        tail = null;
        mAddedRequirements = 0;
        mSatisfiedRequirements = 0;
    }

    public void SetComplete(int index)
    {
        comboMask |= 1 << index;
    }

    public bool IsComplete(int index)
    {
        return (comboMask & (1 << index)) != 0;
    }

    public bool IsComplete()
    {
        return comboMask == FullMask();
    }

    /// <summary>
    /// True when all but one member are complete.
    /// </summary>
    public bool OneLeft()
    {
        if (comboMask == -1)
        {
            return false;
        }
        int done = 0;
        for (int i = 0; i < comboTotal; ++i)
        {
            if (IsComplete(i))
            {
                ++done;
            }
        }
        return done == comboTotal - 1;
    }

    public void AddRequirement(int count)
    {
        mAddedRequirements += count;
    }

    public void SatisfyRequirement()
    {
        ++mSatisfiedRequirements;
    }

    /// <summary>
    /// True once every member and every added requirement has been satisfied.
    /// </summary>
    public bool IsSatisfied()
    {
        return mSatisfiedRequirements >= comboTotal + mAddedRequirements;
    }

    private int FullMask()
    {
        return comboTotal >= 32 ? -1 : (1 << comboTotal) - 1;
    }
}
