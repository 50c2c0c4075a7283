// Stand-ins for the outside Common and OtpCommon libraries: the signed-in user's code and the
// enumeration members that the files name.
namespace Common.variables
{
    public static class connection
    {
        public static string gcUsercode = "";
    }
}

namespace OtpCommon
{
    public enum FileType
    {
        CMB_margin_allocation
    }

    public enum SimulationType
    {
        CUMBALLOPTION
    }
}
