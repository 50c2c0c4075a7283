
/*
 * Declares part of a partial class deriving from BLL.BllDisposable.
 */
namespace Stockfileacrossctcl
{
    public partial class stockfile : BLL.BllDisposable
    {
        /// <summary>
        /// Adds no setup beyond the implicit call to the parameterless base constructor.
        /// </summary>
        public stockfile()
        {
        }
    }
}
