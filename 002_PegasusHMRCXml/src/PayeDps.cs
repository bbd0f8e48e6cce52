/*
 * Public entry point that the host calls. Each query or retrieve builds a fresh DpsQuery or
 * DpsRetrieve over the same storage, logging and overrides, so only host storage and the overrides
 * carry over between calls.
 */
using Pegasus.HMRCXmlInterfaces;

namespace Pegasus.HMRCXml
{
    public class PayeDps : IPayeDps
    {
        private readonly IHostLogging _hostLogging;
        private readonly IHostStorage _hostStorage;
        private readonly IApiControl _apiControl;
        private readonly XmlTools _xmlTools;
        private readonly HttpTools _httpTools;

        /// <summary>
        /// Logging may be null; every logging call in these classes goes through ?., so a null
        /// logger only silences logs.
        /// </summary>
        public PayeDps(IHostStorage hostStorage, IApiControl apiControl)
            : this(hostStorage, null, apiControl)
        {
        }

        public PayeDps(IHostStorage hostStorage, IHostLogging hostLogging, IApiControl apiControl)
        {
            _apiControl = apiControl;
            _hostStorage = hostStorage;
            _hostLogging = hostLogging;
            _xmlTools = new XmlTools(_hostLogging);
            _httpTools = new HttpTools(_hostLogging, _apiControl);
        }

        /// <summary>
        /// Removing the stored token makes the next query or retrieve for this username request a
        /// fresh one.
        /// </summary>
        public IResult DeleteToken(string ggUsername)
        {
            _hostStorage.DeleteToken(ggUsername);
            return GoodResult("Token deleted");
        }

        /// <summary>
        /// Query and retrieve share the same argument rule: exactly one of fromIndex or fromDate
        /// must be non-blank.
        /// </summary>
        public IResult DpsQuery(string ggUsername, string ggPassword, string entity, string dataType, string fromIndex, string fromDate)
        {
            var doQuery = new DpsQuery(_hostStorage, _hostLogging, _apiControl);
            return doQuery.DoQueryAndFormat(ggUsername, ggPassword, entity, dataType, fromIndex, fromDate);
        }

        /// <summary>
        /// fromIndex is a local copy here, so an index converted from a date does not reach this
        /// method's caller.
        /// </summary>
        public IResult DpsRetrieve(string ggUsername, string ggPassword, string entity, string dataType, string fromIndex, string fromDate)
        {
            var doRetrieve = new DpsRetrieve(_hostStorage, _hostLogging, _apiControl);
            return doRetrieve.DoRetrieveAndFormat(ggUsername, ggPassword, entity, dataType, ref fromIndex, fromDate);
        }

        private IResult ErrorResult(string action, ResponseType reason, string message)
        {
            _hostLogging?.LogError(action, message, reason.ToString());

            return new Result
            {
                ResponseCode = (int)System.Net.HttpStatusCode.BadRequest,
                ResponseType = reason,
                Message = message,
            };
        }

        /// <summary>
        /// Unlike HttpTools.GoodResult this does no logging.
        /// </summary>
        private IResult GoodResult(string message)
        {
            return new Result
            {
                ResponseCode = (int)System.Net.HttpStatusCode.OK,
                ResponseType = ResponseType.OK,
                Success = true,
                Message = message,
            };
        }
    }
}
