// Stand-in for Utilizr.Util.ProgressEstimatorSegment (the maker's): one step of a job and how long it is expected to take.
namespace Utilizr.Util
{
    public class ProgressEstimatorSegment
    {
        public ProgressEstimatorSegment(long duration)
        {
            ExpectedMs = duration;
        }

        public long ExpectedMs { get; }
    }
}
