using System;


namespace sytevel.Common.Core.Extensions
{
    public static class IProgressExtensions
    {
        public static void Report(this IProgress<Double> progress, Double done, Double toDo)
        {
            Double percentComplete = 0;

            if (toDo > 0)
            {
                percentComplete = done / toDo * 100.0;
            }

            progress.Report(percentComplete);
        }
    }

}
