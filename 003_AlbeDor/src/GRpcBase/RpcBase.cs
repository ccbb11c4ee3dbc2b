/*
 * Client side of a gRPC link to a core scanning service on the local machine. RpcBase holds one
 * Channel and one generated service client. StartRpcClient, or its retrying async wrapper, must
 * store them before most other calls do any work; until then those calls return a failure default.
 * StartRpcClient opens a new channel and sends a Connect handshake with this client's ID and
 * version. Only after that succeeds does it shut the previous channel and swap the new one into
 * the fields. The remaining methods wrap single RPCs into bools, default responses or tuples, and
 * many of them catch and log exceptions instead of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using RpcProto;
using Serilog;

using AlbeDor;

namespace GRpcBase
{

    /// <summary>
    /// A value type holding a code, a message and data. Copying the struct copies only the
    /// reference to the Data array, not its bytes.
    /// </summary>
    public struct RpcBaseRespCommon
    {
        public int Code { get; set; }
        public string? Message { get; set; }
        public byte[]? Data { get; set; }
    }

    public class RpcBase
    {
        /// <summary>
        /// The same number appears as the string fallback "8469" in StartRpcClientAsync, which
        /// reads the port from the ini file and does not use this constant. Changing one does not
        /// change the other.
        /// </summary>
        public const int DefaultPort = 8469;


        public const int EXITMsgTypeID_Client = 1;
        public const int EXITMsgTypeID_Server = 2;
        /// <summary>
        /// Every member has an explicit number, so reordering members does not change their values.
        /// Zero means no error and the failures start at 100.
        /// </summary>
        public enum ERROR_CODE
        {
            ErrNoError = 0,
            ErrClientExist = 100,
            ErrMasterClientExist = 101,
            ErrCoreNeedRunWithAdmin = 102,
            ErrFileEngineInitFailed = 103,
            ErrAppIntegrityIsBroken = 104,
            ErrLostAutoService = 105,
        }

        public const string ReportMomentScanDone = "scan_done";
        public const string ReportMomentCleanDone = "clean_done";
        public const string RespMessageSuccess = "Success";
        public const string RespMessageFailed = "Failed";
        public const string RespMessageClientNotInitialized = "ClientNotInitialized";
        public const string ErrNotConnectServer = "err_not_connect_server";

        public enum OAVWS_EVENT
        {
            OAVWSEVENT_SCANFILEVIRUS = 2021,
            OAVWSEVENT_CLEANFILEVIRUS = 2022,
            OAVWSEVENT_FEEDBACK = 2023,
            OAVWSEVENT_EXIT = 2024,
            OAVWSEVENT_CORESTATE = 2025,
            OAVWSEVENT_CONNECT = 2026,
        }

        public enum RESPONSE_CODE
        {
            RespCodeFailed = 0,
            RespCodeSuccess = 1
        }

        public enum TServerState
        {
            ServerStateNotinitialized = 0,
            ServerStateIdle = 1,
            ServerStateScanning = 2,
            ServerStateCleaning = 3,
        }

        /// <summary>
        /// Every request built in this class casts the stored member to int and sends it as
        /// ClientID. These numbers are therefore the identity the core receives, and changing one
        /// changes what the core sees.
        /// </summary>
        public enum OAVWS_CLIENT_ID
        {
            CLIENT_ID_NONE = 0,
            CLIENT_ID_TESTSERVER = 10,
            CLIENT_ID_OAVMAIN = 1000,
            CLIENT_ID_OAVGUARD = 1001,
            CLIENT_ID_OAVGUARDPLUGINS = 1002,
            CLIENT_ID_OAVEXCELADDINPLUGINS = 1003,
            CLIENT_ID_OAVWORDADDINPLUGINS = 1004,
        }

        /// <summary>
        /// ReportFeedBack and ReportFeedBackAsync cast this enum to int for the request's DataType.
        /// The numbers, not the names, travel over the wire.
        /// </summary>
        public enum FeedBackDataType
        {
            FeedBackDataType_ScanClean = 1,
            FeedBackDataType_ExcelAddinProtectScanData = 2,
            FeedBackDataType_ExcelAddinProtectGrayQueryData = 3,
            FeedBackDataType_CoreBackgroundStartupScan = 4,
            FeedBackDataType_ExcelAddinProtectActiveReport = 5,
            FeedBackDataType_PluginsDeadStatusReport = 6,
            FeedBackDataType_WordAddinProtectScanData = 7,
            FeedBackDataType_WordAddinProtectGrayQueryData = 8,
            FeedBackDataType_WordAddinProtectActiveReport = 9,
        }

        /// <summary>
        /// When the struct is sent, Data is copied into a protobuf ByteString. Changing the array
        /// after the request is built has no effect on it.
        /// </summary>
        public struct RequestFeedBack
        {
            public string? Uuid;
            public string? AppVer;
            public FeedBackDataType DataType;
            public byte[]? Data;
        }

        private readonly Serilog.ILogger AppLogger;
        private readonly OAVWS_CLIENT_ID LorvadexClientId;
        /// <summary>
        /// Most calls treat conn as the connected flag and test only whether it is non-null, not
        /// the channel's state. StopRpcClient shuts the channel down but does not clear this field.
        /// </summary>
        private Channel? conn;

        // call grpc server servcie 
        private LORVADEXCoreScanService.LORVADEXCoreScanServiceClient? grpcServiceClient;

        /// <summary>
        /// Set from the RespCode of the handshake reply inside StartRpcClient. A code such as 100
        /// (ErrClientExist) does not make the start fail, so callers must read this field
        /// themselves. Connect() does not update it.
        /// </summary>
        public int ConnectCoreRespCode;

        /// <summary>
        /// The client ID is fixed for the life of the object and goes into every request this class
        /// builds.
        /// </summary>
        public RpcBase(OAVWS_CLIENT_ID clientId, Serilog.ILogger logger)
        {
            AppLogger = logger;
            LorvadexClientId = clientId;
        }


        /// <summary>
        /// Becomes true once a StartRpcClient call has stored a channel. It does not probe the
        /// server.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return conn != null;
            }
        }

        /// <summary>
        /// Each attempt rereads ConnCorePort from the "general" section, defaulting to "8469", and
        /// targets localhost. A failed attempt is followed by a one-second wait, including after
        /// the last attempt. For example, retry 3 with no server running gives three attempts and
        /// three waits, about three seconds in all. A retry of 0 or less makes no attempt and
        /// returns false.
        /// </summary>
        public async Task<bool> StartRpcClientAsync(IniOperations iniOp, string clientVer, int retry)
        {
            bool IsSuccess = false;

            int currRet = 0;
            while (currRet < retry)
            {
                string coreServerPort = iniOp.ReadString("general", "ConnCorePort", "8469");

                const string Loopback = "localhost";
                string coreConnHostAddress = $"{Loopback}:{coreServerPort}";

                if (StartRpcClient(coreConnHostAddress, clientVer))
                {
                    IsSuccess = true;
                    break;
                }

                await Task.Delay(1000);

                currRet++;
            }

            return IsSuccess;
        }

        /// <summary>
        /// Builds the channel with insecure credentials. A Grpc.Core channel connects lazily, so
        /// the Connect handshake below is what first reaches the server and proves it is there.
        /// </summary>
        public bool StartRpcClient(string hostAddress, string clientVer)
        {
            bool IsSuccess = false;

            Channel? tmpConn = null;
            LORVADEXCoreScanService.LORVADEXCoreScanServiceClient? tmpGrpcServiceClient = null;

            try
            {
                tmpConn = new Channel(hostAddress, ChannelCredentials.Insecure);

                tmpGrpcServiceClient = new LORVADEXCoreScanService.LORVADEXCoreScanServiceClient(tmpConn);
                try
                {
                    var reply = tmpGrpcServiceClient.Connect(new ReqConnect { ClientID = (int)LorvadexClientId, ClientVer = clientVer });
                    // A null reply still counts as success. In that case ConnectCoreRespCode keeps
                    // its previous value.
                    if (reply != null)
                    {
                        AppLogger.Information("ConnectCoreRespCode: " + reply.RespCode.ToString());

                        this.ConnectCoreRespCode = reply.RespCode;
                    }
                }
                catch (System.Exception e)
                {
                    AppLogger.Error(e.StackTrace);

                    // Shuts the temporary channel down and waits for it, so a failed attempt
                    // leaves no open channel. The fields are untouched, so an earlier connection
                    // stays in place.
                    tmpConn.ShutdownAsync().Wait();
                    return IsSuccess;
                }
            }
            catch (RpcException e)
            {
                AppLogger.Error("gRPC error: " + e.Status.Detail);
            }
            catch (System.Exception e)
            {
                AppLogger.Error(e.StackTrace);
                Console.WriteLine("connect server failed.");
                return IsSuccess;
            }

            // A channel from an earlier start is shut down, not left open.
            StopRpcClient();
            // The fields are replaced only after the new handshake succeeded, so a failed attempt
            // never replaces a working client. StopRpcClient must run first, because it acts on
            // conn while conn still points at the old channel.
            grpcServiceClient = tmpGrpcServiceClient;
            conn = tmpConn;

            IsSuccess = true;
            return IsSuccess;
        }

        /// <summary>
        /// Sends the handshake again on the existing channel and copies the reply's fields into a
        /// fresh RespConnect for the out parameter. There is no try/catch here, so an RpcException
        /// from an unreachable core reaches the caller. The method returns true whenever the call
        /// itself returns.
        /// </summary>
        public bool Connect(string clientVer, out RpcProto.RespConnect respConnectInfo)
        {
            respConnectInfo = new RpcProto.RespConnect();

            bool IsSuccess = false;

            if (conn == null)
            {
                Console.WriteLine("ErrNotConnectServer");
                return IsSuccess;
            }

            var respConnect = this.grpcServiceClient.Connect(new ReqConnect { ClientID = (int)LorvadexClientId, ClientVer = clientVer });

            respConnectInfo.RespCode = respConnect.RespCode;
            respConnectInfo.ServerSate = respConnect.ServerSate;
            respConnectInfo.IsRunAsAdmin = respConnect.IsRunAsAdmin;
            respConnectInfo.ServerPid = respConnect.ServerPid;
            respConnectInfo.RegInfo = respConnect.RegInfo;
            respConnectInfo.Message = respConnect.Message;
            respConnectInfo.ServerVer = respConnect.ServerVer;

            IsSuccess = true;

            return IsSuccess;
        }

        /// <summary>
        /// Starts with Code 0 and "failed", which is returned unchanged when not connected. On an
        /// exception the assignment never happens, so the same starting object is returned with its
        /// Message changed to "exception".
        /// </summary>
        public RespCommon RpcScanProcess()
        {
            RespCommon RpcResp = new RespCommon { Code = 0, Message = "failed" };

            if (conn == null)
            {
                return RpcResp;
            }

            try
            {
                RpcResp = grpcServiceClient.ScanProcessVirus(new ReqCommon { ClientID = (int)LorvadexClientId });
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                RpcResp.Code = 0;
                RpcResp.Message = "exception";
            }

            return RpcResp;
        }

        /// <summary>
        /// Works like RpcScanProcess but puts the exception's own message in the response.
        /// Cancelling the token surfaces as an exception, so it also comes back as Code 0 rather
        /// than being thrown.
        /// </summary>
        public async Task<RespCommon> RpcScanProcessAsync(CancellationToken cancelToken)
        {
            RespCommon RpcResp = new RespCommon { Code = 0, Message = "failed" };

            if (conn == null)
            {
                return RpcResp;
            }

            try
            {
                RpcResp = await grpcServiceClient.ScanProcessVirusAsync(new ReqCommon { ClientID = (int)LorvadexClientId }, cancellationToken: cancelToken);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                RpcResp.Code = 0;
                RpcResp.Message = e.Message;
            }

            return RpcResp;
        }

        /// <summary>
        /// The starting response has an empty VirusName and WbgState 0. It is returned when not
        /// connected or when the call throws, so those failures carry the same values as this
        /// default.
        /// </summary>
        public RespScanFile RpcScanFile(string filePath)
        {
            RespScanFile RpcResp = new RespScanFile { FilePath = filePath, VirusName = "", WbgState = 0 };

            if (conn == null)
            {
                return RpcResp;
            }

            try
            {
                RpcResp = grpcServiceClient.ScanFileVirus(new ReqScanFile { FilePath = filePath });
            }
            catch (Exception e)
            {
                RpcResp.FilePath = filePath;
                Console.WriteLine(e.StackTrace);
            }

            return RpcResp;
        }

        /// <summary>
        /// The deadline is the current UTC time plus timeoutSecs. For example, 30 means the core
        /// must answer within 30 seconds; otherwise the call throws, is caught, and the default
        /// response comes back. A value of 0 sets the deadline to now, so the call fails almost at
        /// once.
        /// </summary>
        public async Task<RespScanFile> RpcScanFileAsync(string filePath, int timeoutSecs, CancellationToken cancelToken)
        {
            RespScanFile RpcResp = new RespScanFile { FilePath = filePath, VirusName = "", WbgState = 0};

            if (conn == null)
            {
                return RpcResp;
            }

            try
            {
                RpcResp = await grpcServiceClient.ScanFileVirusAsync(new ReqScanFile { FilePath = filePath }, deadline: DateTime.UtcNow.AddSeconds(timeoutSecs), cancellationToken: cancelToken);
            }
            catch (Exception e)
            {
                RpcResp.FilePath = filePath;
                Console.WriteLine(e.StackTrace);
            }

            return RpcResp;
        }

        /// <summary>
        /// Returns the reply's CleanState. Any exception yields false and is not logged.
        /// </summary>
        public bool RpcCleanFile(string filePath, string virusName)
        {
            bool IsSuccess = false;

            if (conn == null)
            {
                return IsSuccess;
            }

            try
            {
                var respCleanFile = grpcServiceClient.CleanFileVirus(new ReqCleanFile { FilePath = filePath, VirusName = virusName });

                IsSuccess = respCleanFile.CleanState;
            }
            catch (Exception)
            {
            }

            return IsSuccess;
        }

        /// <summary>
        /// The result is prefilled with the request's file path, so even a failed or unconnected
        /// call tells the caller which file it was about.
        /// </summary>
        public async Task<(bool, RespCleanFile)> RpcCleanFileAsync(ReqCleanFile itemCleanFile, int timeoutSecs, CancellationToken cancelToken)
        {
            bool IsSuccess = false;
            RespCleanFile outCleanResult = new RespCleanFile { FilePath = itemCleanFile.FilePath };

            if (conn == null)
            {
                return new(IsSuccess, outCleanResult);
            }

            try
            {
                outCleanResult = await grpcServiceClient.CleanFileVirusAsync(itemCleanFile, deadline: DateTime.UtcNow.AddSeconds(timeoutSecs), cancellationToken: cancelToken);
                IsSuccess = outCleanResult.CleanState;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "clean file failed.");

                // This branch runs only when the call returned null and reading CleanState then
                // threw. When the call itself throws, the assignment never happens and the
                // prefilled object is still held.
                if (outCleanResult == null)
                {
                    outCleanResult = new RespCleanFile { FilePath = itemCleanFile.FilePath, CleanState = false };
                }
            }

            return new(IsSuccess, outCleanResult);
        }


        /// <summary>
        /// Blocks until the core replies and prints the reply. The request is built outside the
        /// try, so an exception while building it reaches the caller rather than being caught.
        /// </summary>
        public void ReportFeedBack(RequestFeedBack feedBackData)
        {
            if (conn == null)
            {
                return;
            }

            var reqBody = new ReqFeedBack
            {
                Uuid = feedBackData.Uuid,
                AppVer = feedBackData.AppVer,
                DataType = (int)feedBackData.DataType,
                Data = Google.Protobuf.ByteString.CopyFrom(feedBackData.Data)
            };

            try
            {
                var result = this.grpcServiceClient.ReportFeedBack(reqBody);

                Console.WriteLine("ReportFeedBack reply:" + result.ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine("reportfeedback exception\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Cancelling the token surfaces as an exception inside the try. It is printed and not
        /// rethrown, so callers cannot tell cancellation from other failures by the return.
        /// </summary>
        public async Task ReportFeedBackAsync(RequestFeedBack feedBackData, CancellationToken cancellationToken)
        {
            if (conn == null)
            {
                return;
            }

            var reqBody = new ReqFeedBack
            {
                Uuid = feedBackData.Uuid,
                AppVer = feedBackData.AppVer,
                DataType = (int)feedBackData.DataType,
                Data = Google.Protobuf.ByteString.CopyFrom(feedBackData.Data)
            };

            try
            {
                var result = await this.grpcServiceClient.ReportFeedBackAsync(reqBody, cancellationToken: cancellationToken);

                Console.WriteLine("ReportFeedBack reply:" + result.ToString());

            }
            catch (Exception e)
            {
                Console.WriteLine("reportfeedback exception\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Unlike most calls here it has no conn check. Any failure, including a call made before a
        /// client was stored, is caught and printed with the full exception text.
        /// </summary>
        public void ExitCore()
        {
            try
            {
                grpcServiceClient.ExitCore(new ReqCommon { ClientID = (int)LorvadexClientId });
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Error: {0}", e));
            }
        }

        /// <summary>
        /// Follows the same pattern as ExitCore: no connection check, and every exception is caught
        /// and printed.
        /// </summary>
        public void RestartCore()
        {
            try
            {
                grpcServiceClient.RestartCore(new ReqCommon { ClientID = (int)LorvadexClientId });

            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Error: {0}", e));
            }
        }

        /// <summary>
        /// Skips a channel already in the Shutdown state, so repeated calls do no extra work. It
        /// blocks until shutdown completes. It returns true when there is no channel at all and
        /// false only if shutdown throws. conn is not cleared, so IsConnected stays true
        /// afterwards.
        /// </summary>
        public bool StopRpcClient()
        {
            bool IsSuccess = false;

            try
            {
                if ((conn != null) && (conn.State != ChannelState.Shutdown))
                {
                    conn.ShutdownAsync().Wait();
                }

                IsSuccess = true;
            }
            catch (Exception) { }

            return IsSuccess;
        }

        /// <summary>
        /// True means the call returned without an exception. The reply itself is discarded.
        /// </summary>
        public bool RegisterApp()
        {
            bool IsSuccess = false;

            if (conn == null)
            {
                return IsSuccess;
            }

            try
            {
                grpcServiceClient.RegisterApp(new ReqCommon { ClientID = (int)LorvadexClientId });

                IsSuccess = true;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex, "RegisterApp exception");
            }

            return IsSuccess;
        }

        /// <summary>
        /// Clone gives the caller its own copy of the protobuf message. If the reply has no
        /// RegInfo, the Clone call throws, which is caught, and the method returns false with the
        /// empty REGINFO set at the top.
        /// </summary>
        public bool RegisteredInfo(out REGINFO resp)
        {
            resp = new REGINFO();

            bool IsSuccess = false;

            if (conn == null)
            {
                return IsSuccess;
            }

            try
            {
                var cinfo = grpcServiceClient.RegisteredInfo(new ReqCommon { ClientID = (int)LorvadexClientId });

                resp = cinfo.RegInfo.Clone();

                IsSuccess = true;
            }
            catch (Exception)
            {
                Console.WriteLine("RegisteredInfo exception");
            }

            return IsSuccess;

        }

        /// <summary>
        /// The text is encoded as UTF-8 bytes before sending, so "abc" becomes three bytes. A null
        /// regText makes GetBytes throw, which is caught and gives false.
        /// </summary>
        public bool SavePreRegData(string regText)
        {
            bool IsSuccess = false;

            if (conn == null)
            {
                return IsSuccess;
            }

            try
            {

                byte[] u8regText = System.Text.Encoding.UTF8.GetBytes(regText);

                ReqByteData byteData = new ReqByteData { Data = Google.Protobuf.ByteString.CopyFrom(u8regText) };
                grpcServiceClient.SavePreRegData(byteData);

                IsSuccess = true;
            }
            catch (Exception)
            {
                Console.WriteLine("RegisteredInfo exception");
            }

            return IsSuccess;
        }

        /// <summary>
        /// Starts the async stub without awaiting it, so the method returns true as soon as the
        /// request is issued. The result and any server error are not observed here.
        /// </summary>
        public bool StartGuardPlugins()
        {
            bool IsSuccess = false;

            if (conn == null)
            {
                return IsSuccess;
            }

            grpcServiceClient.StartGuardPluginsAsync(new ReqCommon { ClientID = (int)LorvadexClientId });

            IsSuccess = true;

            return IsSuccess;
        }

        /// <summary>
        /// Issues the call through the async stub without awaiting it, like StartGuardPlugins. The
        /// true it returns means only that the request was issued.
        /// </summary>
        public bool SyncPluginStatus(PLUGINSTATUSINFO itemStatusInfo)
        {
            bool IsSuccess = false;

            if (conn == null)
            {
                return IsSuccess;
            }

            ReqPluginStatusInfo reqInfo = new ReqPluginStatusInfo { PluginStatusInfo = itemStatusInfo };

            grpcServiceClient.SyncPluginStatusAsync(reqInfo);

            IsSuccess = true;

            return IsSuccess;
        }

        /// <summary>
        /// This blocking call has no try/catch, so RPC errors propagate to the caller. The out
        /// parameter starts as an empty response, so an unconnected caller still receives an
        /// object.
        /// </summary>
        public bool GetPluginsStatusInfoList(out RespPluginsStatus pluginsStatus)
        {
            bool IsSuccess = false;

            pluginsStatus = new RespPluginsStatus();

            if (conn == null)
            {
                return IsSuccess;
            }

            pluginsStatus = grpcServiceClient.GetPluginsStatus(new ReqCommon { ClientID = (int)LorvadexClientId });

            IsSuccess = true;

            return IsSuccess;
        }

        /// <summary>
        /// If the call throws, the out parameter keeps the empty list created above and the method
        /// returns false.
        /// </summary>
        public bool GetPluginsList(out RespPluginsList pluginsList)
        {
            bool IsSuccess = false;

            pluginsList = new RespPluginsList();

            if (conn == null)
            {
                return IsSuccess;
            }

            try
            {

                pluginsList = grpcServiceClient.GetGuardPlugins(new ReqCommon { ClientID = (int)LorvadexClientId });

                IsSuccess = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("GetPluginsList exception\n" + e.StackTrace);
            }

            return IsSuccess;
        }
    }
}
