/*
 * Hands out the shared Config singleton, which is loaded on the first request.
 */
using DorbeVex.Common;

namespace DorbeVex.Common
{
    public class ConfigProvider : IConfigProvider
    {
        public Config LoadConfig()
        {
            return Config.Instance;
        }
    }
}
