// Stand-in for the outside BLL library: only the base class that both libraries' classes derive
// from. It holds nothing of its own to release.
using System;

namespace BLL
{
    public class BllDisposable : IDisposable
    {
        public BllDisposable()
        {
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
