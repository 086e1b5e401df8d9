// Replacement for the maker's DentalConfig library (not to be had): the file selection rules of a
// custom function of a file filter.
using System.Collections.Generic;

namespace DentalConfig.FileFilters
{
    public interface IFilterCustomFunctionHandlerHelper
    {
        /// <summary>
        /// The files that can serve as the function's input.
        /// </summary>
        IEnumerable<string> FilterInputFiles(IEnumerable<string> files);

        string GetHumanReadableName(string filename);

        /// <summary>
        /// The dependent files that belong to the given input file.
        /// </summary>
        IEnumerable<string> FilterDependentFiles(string inputFile, IEnumerable<string> dependentFiles);

        bool RequiresExternalInputFile { get; }
    }
}
