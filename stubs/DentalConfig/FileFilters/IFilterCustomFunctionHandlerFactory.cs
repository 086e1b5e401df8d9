// Replacement for the maker's DentalConfig library (not to be had): the program's source of the
// custom functions that file filters name by id.
namespace DentalConfig.FileFilters
{
    public interface IFilterCustomFunctionHandlerFactory
    {
        /// <summary>
        /// The handler of the function for a project, or null when the id is unknown.
        /// </summary>
        IFilterCustomFunctionHandler Create(string customFunctionId, string projectDir, string projectId);

        /// <summary>
        /// The handler of the function for one input file of a project, or null when the id is unknown.
        /// </summary>
        IFilterCustomFunctionHandler Create(string customFunctionId, string projectDir, string projectId, string inputFile);

        IFilterCustomFunctionHandlerHelper CreateHelper(string customFunctionId);
    }
}
