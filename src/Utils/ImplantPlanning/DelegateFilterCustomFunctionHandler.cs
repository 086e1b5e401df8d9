/*
 * Wraps two caller-supplied delegates as a filter custom function handler: listing the required
 * files runs the first delegate, and producing the final files runs the second, with both results
 * passed back unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig.FileFilters;
using DentalDB.Utils.ImplantPlanning;

namespace DentalDB.Utils.ImplantPlanning
{
    public class DelegateFilterCustomFunctionHandler : IFilterCustomFunctionHandler
    {
        private Func<IEnumerable<string>> _filesRequiredFunc;
        private Func<Task<List<string>>> _filesFinalFunc;

        public DelegateFilterCustomFunctionHandler(Func<IEnumerable<string>> filesRequiredFunc, Func<Task<List<string>>> filesFinalFunc)
        {
            _filesRequiredFunc = filesRequiredFunc;
            _filesFinalFunc = filesFinalFunc;
        }

        public IEnumerable<string> GetFilesRequired()
        {
            return _filesRequiredFunc.Invoke();
        }

        /// <summary>
        /// The cancellation token and progress reporter are not forwarded, so the second delegate
        /// alone governs cancellation and progress.
        /// </summary>
        public Task<List<string>> GetFinalFiles(CancellationToken ct, IProgress<double> progress)
        {
            return _filesFinalFunc.Invoke();
        }

        public bool RequiresExternalInputFile { get { return true; } }
    }
}
