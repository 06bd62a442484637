/*
 * Result codes returned by game-server binding: negatives reject the bind, while 0 and 1 accept
 * it.
 */
namespace Pomelo.CYVATROModule
{
    public static class GSBindResult
    { 
        public static readonly int UNKOWN = -3; // 未知异常
        public static readonly int PARAM_ERROR = -2;
        public static readonly int ALREADY_EXISTS = -1; // 已存在
        
        public static readonly int JOIN_OK = 0; // 通过验证
        public static readonly int JOIN_RECONNECT = 1; // 通过验证（断线重连）
    }
}
