// Stand-in for the COM running-object table, which Mono lacks (its Marshal.GetActiveObject only
// throws NotImplementedException). In namespace stools, so that mymicro.create_mymicro binds to
// it: the stand-in MicroStation registers itself here when it starts and revokes itself when it
// quits.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace stools
{
    public static class Marshal
    {
        static readonly Dictionary<string, object> running = new Dictionary<string, object>();

        public static object GetActiveObject(string progID)
        {
            object o;
            if (running.TryGetValue(progID, out o))
            {
                return o;
            }
            // MK_E_UNAVAILABLE: no running object is registered under that name.
            throw new COMException("Operation unavailable", unchecked((int)0x800401E3));
        }
        public static void RegisterActiveObject(string progID, object o)
        {
            running[progID] = o;
        }
        public static void RevokeActiveObject(string progID)
        {
            running.Remove(progID);
        }
    }
}
