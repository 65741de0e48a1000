using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.Context
{
    public delegate ServerRuntimeContext ServerRuntimeContextDelegate();
}
