/*
 * Callback contract for reporting progress, output lines and errors; all four operations are
 * one-way, so senders never wait for replies.
 */
using System.ServiceModel;

namespace sytevel.Common.Core.Xpo.Service.Contract
{
    public interface IServiceCallback
	{
		[OperationContract(IsOneWay = true)]
		void Progress(string caption, double percent);

		[OperationContract(IsOneWay = true)]
		void WriteLine(string line, params object[] args);

		[OperationContract(IsOneWay = true)]
		void WriteError(string message);

		[OperationContract(IsOneWay = true)]
		void ProgressReport(double value);
	}
}
