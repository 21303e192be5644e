namespace sytevel.Common.Core.Progress
{
    /// <summary>
    /// Progress of a long task: the steps done and the steps to do.
    /// </summary>
    public class ProgressResult
    {
        public double Done { get; set; }

        public double ToDo { get; set; }
    }
}
