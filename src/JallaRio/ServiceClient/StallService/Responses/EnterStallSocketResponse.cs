namespace JallaRio.ServiceClient.StallService.Responses {
    /// <summary>
    /// 进入市场的响应
    /// </summary>
    public class EnterStallSocketResponse {

        /// <summary>
        /// 错误号码
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// 市场
        /// </summary>
        public Stall Stall { get; set; }
    }
}
