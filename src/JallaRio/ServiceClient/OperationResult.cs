using System;

namespace JallaRio.ServiceClient {
    /// <summary>
    /// 操作结果
    /// </summary>
    public class OperationResult {
        /// <summary>
        /// Shared instance returned by every Success call; callers must not modify it, as that
        /// changes all later results.
        /// </summary>
        static readonly OperationResult _success = new OperationResult {ErrorCode = 1};

        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode;

        /// <summary>
        /// 异常信息
        /// </summary>
        public Exception Error;

        /// <summary>
        /// 操作成功
        /// </summary>
        /// <returns>The success.</returns>
        public static OperationResult Success() {
            return _success;
        }

        /// <summary>
        /// 操作失败
        /// </summary>
        /// <returns>The failed.</returns>
        /// <param name="errorCode">Error code.</param>
        /// <param name="error">Error.</param>
        public static OperationResult Failed(int errorCode, Exception error = null) {
            // Each failure gets a fresh instance, so its fields may be set freely.
            return new OperationResult {ErrorCode = errorCode, Error = error};
        }
    }

    /// <summary>
    /// 操作结果
    /// </summary>
    public class OperationResult<T> where T : class {
        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode;

        /// <summary>
        /// 异常信息
        /// </summary>
        public Exception Error;

        /// <summary>
        /// 返回的状态
        /// </summary>
        public T State;

        /// <summary>
        /// 操作成功
        /// </summary>
        /// <returns>The success.</returns>
        public static OperationResult<T> Success(T state) {
            // ErrorCode 1 matches ServerError.None, the success code.
            return new OperationResult<T> {ErrorCode = 1, State = state};
        }

        /// <summary>
        /// 操作失败
        /// </summary>
        /// <returns>The failed.</returns>
        /// <param name="errorCode">Error code.</param>
        /// <param name="error">Error.</param>
        public static OperationResult<T> Failed(int errorCode, Exception error = null) {
            // Forwards with a null State so a failure carries no state unless the three-argument
            // overload is used.
            return Failed(errorCode, error, null);
        }

        public static OperationResult<T> Failed(int errorCode, Exception error, T state) {
            return new OperationResult<T> {ErrorCode = errorCode, Error = error, State = state};
        }
    }
}
