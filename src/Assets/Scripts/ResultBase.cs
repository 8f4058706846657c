/*
 * Holds an operation's outcome flags: Cancel marks it finished but failed, and Reset returns both
 * flags to false.
 */
using UnityEngine;

public abstract class ResultBase {
    
    //Result
    public bool Success;
    public bool IsCompleted;

    public ResultBase() {
        Success = false;
        IsCompleted = false;
    }

    public virtual void Cancel() {
        IsCompleted = true;
        Success = false;
    }

    public virtual void Reset() {
        Success = false;
        IsCompleted = false;
    }
}
