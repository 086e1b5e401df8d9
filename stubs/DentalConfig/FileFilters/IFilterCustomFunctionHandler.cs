// Replacement for the maker's DentalConfig library (not to be had): a custom function of a file
// filter, which names the files a project needs and produces the final files.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DentalConfig.FileFilters
{
    public interface IFilterCustomFunctionHandler
    {
        /// <summary>
        /// The files the function needs as input.
        /// </summary>
        IEnumerable<string> GetFilesRequired();

        /// <summary>
        /// Produces the files that the filter passes on.
        /// </summary>
        Task<List<string>> GetFinalFiles(CancellationToken ct, IProgress<double> progress);
    }
}
