// Stands in for Thread.SetProcessorAffinity, which exists only in the Xbox 360's runtime.
// The desktop scheduler places threads itself, so the call does nothing here. It lives in the
// global namespace so every caller finds it, with or without a using of System.Threading.
using System.Threading;

public static class ThreadAffinity
{
    public static void SetProcessorAffinity(this Thread thread, params int[] processors)
    {
    }
}
