// Stand-in for the scan engine oavcore.exe, which can't be had here: a plain console program that
// serves LORVADEXCoreScanService with Grpc.Core on 127.0.0.1 at the ini's general/ConnCorePort.
// It finds a virus only where a file holds one of the marker strings below, and as the licence
// check's stand-in it never reports a registration.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlbeDor;
using AppMutex;
using Google.Protobuf;
using Grpc.Core;
using RpcProto;

namespace OavCoreStub
{
    public class Program
    {
        /// <summary>Marker string in a file → the virus name the stand-in reports for it.</summary>
        public static readonly Dictionary<string, string> Markers = new Dictionary<string, string>
        {
            { "LORVADEX-TEST-MACRO-VIRUS", "Macro.Test.Marker" },
            { "LORVADEX-TEST-SUSPICIOUS", "Heuristic.Macro.Test" },
        };

        public static void Main(string[] args)
        {
            var ini = new IniOperations(Common.GetAppIniFilePath(), null);
            int port = int.Parse(ini.ReadString("general", "ConnCorePort", GRpcBase.RpcBase.DefaultPort.ToString()));
            Start(port);
            Console.WriteLine("oavcore stand-in listening on 127.0.0.1:" + port + ", Ctrl+C to stop");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
        }

        public static Server Start(int port)
        {
            var server = new Server { Services = { LORVADEXCoreScanService.BindService(new EngineService()) }, Ports = { new ServerPort("127.0.0.1", port, ServerCredentials.Insecure) } };
            server.Start();
            new ExeMutex().SetExeRunningFlag("oavcore");
            return server;
        }

        /// <summary>The virus name of the first marker the bytes hold, or null.</summary>
        public static string FindMarker(byte[] data, out string marker)
        {
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(data);
            marker = Markers.Keys.FirstOrDefault(m => text.Contains(m));
            return marker == null ? null : Markers[marker];
        }
    }

    class EngineService : LORVADEXCoreScanService.LORVADEXCoreScanServiceBase
    {
        private const int FILE_WBG_STATUS_BLACK = 2;
        private readonly ConcurrentDictionary<string, PLUGINSTATUSINFO> PluginStatus = new ConcurrentDictionary<string, PLUGINSTATUSINFO>();
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private static Task<RespCommon> Success() => Task.FromResult(new RespCommon { Code = 1, Message = GRpcBase.RpcBase.RespMessageSuccess });

        public override Task<RespConnect> Connect(ReqConnect request, ServerCallContext context)
        {
            Console.WriteLine("connect: client " + request.ClientID + " ver " + request.ClientVer);
            return Task.FromResult(new RespConnect
            {
                RespCode = 0,
                ServerVer = "1.0.0.0",
                ServerPid = Process.GetCurrentProcess().Id,
                ServerSate = (int)GRpcBase.RpcBase.TServerState.ServerStateIdle,
                RegInfo = new REGINFO { IsRegistered = false },
            });
        }

        public override Task<RespRegInfo> RegisteredInfo(ReqCommon request, ServerCallContext context) => Task.FromResult(new RespRegInfo { RegInfo = new REGINFO { IsRegistered = false } });

        public override Task<RespCommon> RegisterApp(ReqCommon request, ServerCallContext context) => Task.FromResult(new RespCommon { Code = 0, Message = "not registered" });

        public override Task<RespCommon> SavePreRegData(ReqByteData request, ServerCallContext context) => Task.FromResult(new RespCommon { Code = 0, Message = "registration refused" });

        public override Task<RespScanFile> ScanFileVirus(ReqScanFile request, ServerCallContext context)
        {
            var resp = new RespScanFile { FilePath = request.FilePath };
            if (File.Exists(request.FilePath))
            {
                string virus = Program.FindMarker(File.ReadAllBytes(request.FilePath), out _);
                if (virus != null)
                {
                    resp.WbgState = FILE_WBG_STATUS_BLACK;
                    resp.VirusName = virus;
                }
            }
            Console.WriteLine("scan: " + request.FilePath + " → " + (resp.VirusName == "" ? "clean" : resp.VirusName));
            return Task.FromResult(resp);
        }

        public override Task<RespCleanFile> CleanFileVirus(ReqCleanFile request, ServerCallContext context)
        {
            var resp = new RespCleanFile { FilePath = request.FilePath, Message = "no virus found" };
            if (File.Exists(request.FilePath) && Program.FindMarker(File.ReadAllBytes(request.FilePath), out string marker) != null)
            {
                File.WriteAllBytes(request.FilePath, Latin1.GetBytes(Latin1.GetString(File.ReadAllBytes(request.FilePath)).Replace(marker, "")));
                resp.CleanState = true;
                resp.Message = "cleaned";
            }
            Console.WriteLine("clean: " + request.FilePath + " → " + resp.Message);
            return Task.FromResult(resp);
        }

        public override Task<RespCommon> ScanProcessVirus(ReqCommon request, ServerCallContext context)
        {
            var found = new List<string>();
            foreach (var proc in Process.GetProcesses())
            {
                try
                {
                    string exe = proc.MainModule.FileName;
                    string virus = Program.FindMarker(File.ReadAllBytes(exe), out _);
                    if (virus != null)
                        found.Add(exe + ": " + virus);
                }
                catch (Exception)
                {
                }
            }
            return Task.FromResult(new RespCommon { Code = 1, Message = found.Count + " found", Data = ByteString.CopyFromUtf8(string.Join("\n", found)) });
        }

        public override Task<RespCommon> ReportFeedBack(ReqFeedBack request, ServerCallContext context)
        {
            Console.WriteLine("feedback: type " + request.DataType + " " + Encoding.Default.GetString(request.Data.ToByteArray()));
            return Success();
        }

        public override Task<RespCommon> SyncPluginStatus(ReqPluginStatusInfo request, ServerCallContext context)
        {
            PluginStatus[request.PluginStatusInfo.PluginID] = request.PluginStatusInfo;
            return Success();
        }

        public override Task<RespPluginsStatus> GetPluginsStatus(ReqCommon request, ServerCallContext context) => Task.FromResult(new RespPluginsStatus { PluginStatusInfoList = { PluginStatus.Values } });

        public override Task<RespPluginsList> GetGuardPlugins(ReqCommon request, ServerCallContext context)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins.json");
            return Task.FromResult(JsonParser.Default.Parse<RespPluginsList>(File.ReadAllText(file)));
        }

        public override Task<RespCommon> StartGuardPlugins(ReqCommon request, ServerCallContext context) => Success();
        public override Task<RespCommon> RestartCore(ReqCommon request, ServerCallContext context) => Success();
        public override Task<RespCommon> ExitCore(ReqCommon request, ServerCallContext context) => Success();
        public override Task<RespCommon> Ping(ReqCommon request, ServerCallContext context) => Success();
        public override Task<RespCommon> ReInitEngine(ReqCommon request, ServerCallContext context) => Success();
    }
}
