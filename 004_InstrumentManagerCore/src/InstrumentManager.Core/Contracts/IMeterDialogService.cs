/*
 * Asynchronously opens a stream for reading, appending or creating, each returning StreamDetails.
 */
using System.Threading.Tasks;

namespace InstrumentManager.Core.Contracts
{
	public interface IMeterDialogService
	{
		Task<StreamDetails> OpenReadStream();
		Task<StreamDetails> OpenAppendStream();
		Task<StreamDetails> CreateStream();
	}
}
