// Stand-in for RAGE Plugin Hook's Rage.Native.NativeFunction: every native call is written as a line; the two natives
// whose answers the plug-in reads answer from the host's state.
using System;
using System.Dynamic;
using System.Linq;

namespace Rage.Native
{
    public static class NativeFunction
    {
        private static readonly NativeCaller _natives = new NativeCaller();

        public static dynamic Natives
        {
            get { return _natives; }
        }

        private sealed class NativeCaller : DynamicObject
        {
            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                Game.Write("native", binder.Name + "(" + string.Join(", ", args.Select(a => Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture))) + ")");
                result = null;
                switch (binder.Name)
                {
                    case "IS_CONTROL_JUST_PRESSED":
                        result = Game.JustPressedControl == Convert.ToInt32(args[1]);
                        break;
                    case "GET_GROUND_Z_FOR_3D_COORD":
                        args[3] = args[2];
                        break;
                }
                return true;
            }
        }
    }
}
