/*
 * Event arguments that carry one IAsyncResult, set by the constructor and read or replaced through
 * the get and set methods.
 */
using System;

sealed internal class AsyncResultArgs : EventArgs
{
    private IAsyncResult myAsyncResult;

    public AsyncResultArgs(IAsyncResult Result)
    {
        myAsyncResult = Result;
    }
    public IAsyncResult GetAsyncResult()
    {
        return myAsyncResult;
    }
    public void SetAsyncResult(IAsyncResult Result)
    {
        myAsyncResult = Result;
    }
}
