using System.Threading.Tasks;

namespace ZalraVo.Common.Threading
{
    /// <summary>
    /// One task that has already run to completion, returned when there is nothing to wait for.
    /// </summary>
    public static class CompletedTask
    {
        public static readonly Task Default = Task.FromResult<object>(null);
    }
}
