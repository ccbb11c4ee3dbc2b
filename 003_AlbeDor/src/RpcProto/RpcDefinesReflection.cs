#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace RpcProto {

  /// <summary>Holder for reflection information generated from rpcDefines.proto</summary>
  public static class RpcDefinesReflection {

    #region Descriptor
    /// <summary>
    /// Returns the descriptor the static constructor stored. C# runs the type initializer before
    /// any static member is first read, so a caller never sees the field before it is assigned. If
    /// the constructor threw, every read here raises TypeInitializationException instead.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned in exactly one place, at the end of the static constructor, and only read through
    /// Descriptor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this once per application domain, before the first use of the class, and
    /// serializes concurrent first calls. The decode and the descriptor build therefore happen a
    /// single time, and every caller shares the same FileDescriptor instance.
    /// </summary>
    static RpcDefinesReflection() {
      // The base64 text is split into chunks only to keep the source lines short, and
      // string.Concat rejoins them in their written order. A chunk can end partway through a
      // base64 group, so dropping, reordering or editing any chunk corrupts the bytes. A malformed
      // result makes FromBase64String throw FormatException, which fails the whole type
      // initializer. The decoded bytes are a serialized descriptor, and they must agree with the
      // message classes listed below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChBycGNEZWZpbmVzLnByb3RvEghScGNQcm90byLQAQoNUExVR0lOX0RFRklO",
            "RRIQCghQbHVnaW5JZBgBIAEoCRIVCg1QbHVnaW5FeGVOYW1lGAIgASgJEhAK",
            "CEljb25OYW1lGAMgASgJEhIKClBsdWdpbk5hbWUYBCABKAkSEwoLRGVzY3Jp",
            "cHRpb24YBSABKAkSEQoJTXV0ZXhOYW1lGAYgASgJEhQKDFJlbGF0aXZlUGF0",
            "aBgHIAEoCRIOCgZQYXJhbXMYCCABKAkSFAoMSXNTdGFuZGFsb25lGAkgASgI",
            "EgwKBEhvc3QYCiABKAkingEKEVBMVUdJTklURU1DT05URU5UEi0KDFBsdWdp",
            "bkRlZmluZRgBIAEoCzIXLlJwY1Byb3RvLlBMVUdJTl9ERUZJTkUSEAoISWNv",
            "blBhdGgYAiABKAkSDwoHRXhlUGF0aBgDIAEoCRIRCglBdXRvU3RhcnQYBCAB",
            "KAgSEQoJSXNSdW5uaW5nGAUgASgIEhEKCVN0YXRlVGV4dBgGIAEoCSKKAQoQ",
            "UExVR0lOU1RBVFVTSU5GTxIQCghQbHVnaW5JRBgBIAEoCRIVCg1QbHVnaW5F",
            "eGVOYW1lGAIgASgJEg8KB1ZlcnNpb24YAyABKAkSEQoJQXV0b1N0YXJ0GAQg",
            "ASgIEhEKCUlzUnVubmluZxgFIAEoCBIWCg5MYXN0U3luY1NlY29uZBgGIAEo",
            "BSKLAQoHUkVHSU5GTxIUCgxJc1JlZ2lzdGVyZWQYASABKAgSEAoIVXNlck5h",
            "bWUYAiABKAkSEwoLRXhwaXJlZERhdGUYAyABKAkSEAoIUGhvbmVOdW0YBCAB",
            "KAkSEQoJQXV0aExpbWl0GAUgASgFEgwKBFNlZWQYBiABKAkSEAoIQXV0aFR5",
            "cGUYByABKAUiHQoJUmVxQ29tbW9uEhAKCENsaWVudElEGAEgASgFIjkKClJl",
            "c3BDb21tb24SDAoEQ29kZRgBIAEoBRIPCgdNZXNzYWdlGAIgASgJEgwKBERh",
            "dGEYAyABKAwiMQoKUmVxQ29ubmVjdBIQCghDbGllbnRJRBgBIAEoBRIRCglD",
            "bGllbnRWZXIYAiABKAkipAEKC1Jlc3BDb25uZWN0EhAKCFJlc3BDb2RlGAEg",
            "ASgFEhIKClNlcnZlclNhdGUYAiABKAUSFAoMSXNSdW5Bc0FkbWluGAMgASgI",
            "EhEKCVNlcnZlclBpZBgEIAEoBRIiCgdSZWdJbmZvGAUgASgLMhEuUnBjUHJv",
            "dG8uUkVHSU5GTxIPCgdNZXNzYWdlGAYgASgJEhEKCVNlcnZlclZlchgHIAEo",
            "CSIfCgtSZXFTY2FuRmlsZRIQCghGaWxlUGF0aBgBIAEoCSIkChBSZXFTYW5N",
            "dWx0aVBhdGhzEhAKCFBhdGhMaXN0GAEgAygJIhsKC1JlcUJ5dGVEYXRhEgwK",
            "BERhdGEYASABKAwi5AEKDFJlc3BTY2FuRmlsZRIQCghGaWxlUGF0aBgBIAEo",
            "CRIQCghGaWxlSGFzaBgCIAEoCRIQCghGaWxlVHlwZRgDIAEoCRIQCghXYmdT",
            "dGF0ZRgEIAEoBRIRCglWaXJ1c05hbWUYBSABKAkSFgoOU2lnbkZyb21Tb3Vy",
            "Y2UYBiABKAUSDgoGQWN0aW9uGAcgASgFEhIKCkNsZWFuU3RhdGUYCCABKAUS",
            "EgoKRXh0ZW5kVHlwZRgJIAEoBRIVCg1FeHRlbmRTdWJUeXBlGAogASgFEhIK",
            "CkV4dGVuZEluZm8YCyABKAkiMwoMUmVxQ2xlYW5GaWxlEhAKCEZpbGVQYXRo",
            "GAEgASgJEhEKCVZpcnVzTmFtZRgCIAEoCSJGCg1SZXNwQ2xlYW5GaWxlEhAK",
            "CEZpbGVQYXRoGAEgASgJEhIKCkNsZWFuU3RhdGUYAiABKAgSDwoHTWVzc2Fn",
            "ZRgDIAEoCSIdCgdSZXFFeGl0EhIKCkV4aXRUeXBlSUQYASABKAUiOwoPUmVz",
            "cFNlcnZlclN0YXRlEhIKClNlcnZlclNhdGUYASABKAUSFAoMSXNSdW5Bc0Fk",
            "bWluGAIgASgIIksKC1JlcUZlZWRCYWNrEgwKBFV1aWQYASABKAkSDgoGQXBw",
            "VmVyGAIgASgJEhAKCERhdGFUeXBlGAMgASgFEgwKBERhdGEYBCABKAwiMQoL",
            "UmVzcFJlZ0luZm8SIgoHUmVnSW5mbxgBIAEoCzIRLlJwY1Byb3RvLlJFR0lO",
            "Rk8iSwoTUmVxUGx1Z2luU3RhdHVzSW5mbxI0ChBQbHVnaW5TdGF0dXNJbmZv",
            "GAEgASgLMhouUnBjUHJvdG8uUExVR0lOU1RBVFVTSU5GTyJNChFSZXNwUGx1",
            "Z2luc1N0YXR1cxI4ChRQbHVnaW5TdGF0dXNJbmZvTGlzdBgBIAMoCzIaLlJw",
            "Y1Byb3RvLlBMVUdJTlNUQVRVU0lORk8iQwoPUmVzcFBsdWdpbnNMaXN0EjAK",
            "C1BsdWdpbnNMaXN0GAEgAygLMhsuUnBjUHJvdG8uUExVR0lOSVRFTUNPTlRF",
            "TlQylQgKEk9BVkNvcmVTY2FuU2VydmljZRI4CgdDb25uZWN0EhQuUnBjUHJv",
            "dG8uUmVxQ29ubmVjdBoVLlJwY1Byb3RvLlJlc3BDb25uZWN0IgASOwoMUmVJ",
            "bml0RW5naW5lEhMuUnBjUHJvdG8uUmVxQ29tbW9uGhQuUnBjUHJvdG8uUmVz",
            "cENvbW1vbiIAEj8KEFNjYW5Qcm9jZXNzVmlydXMSEy5ScGNQcm90by5SZXFD",
            "b21tb24aFC5ScGNQcm90by5SZXNwQ29tbW9uIgASQAoNU2NhbkZpbGVWaXJ1",
            "cxIVLlJwY1Byb3RvLlJlcVNjYW5GaWxlGhYuUnBjUHJvdG8uUmVzcFNjYW5G",
            "aWxlIgASQwoOQ2xlYW5GaWxlVmlydXMSFi5ScGNQcm90by5SZXFDbGVhbkZp",
            "bGUaFy5ScGNQcm90by5SZXNwQ2xlYW5GaWxlIgASPwoOUmVwb3J0RmVlZEJh",
            "Y2sSFS5ScGNQcm90by5SZXFGZWVkQmFjaxoULlJwY1Byb3RvLlJlc3BDb21t",
            "b24iABI3CghFeGl0Q29yZRITLlJwY1Byb3RvLlJlcUNvbW1vbhoULlJwY1By",
            "b3RvLlJlc3BDb21tb24iABI6CgtSZXN0YXJ0Q29yZRITLlJwY1Byb3RvLlJl",
            "cUNvbW1vbhoULlJwY1Byb3RvLlJlc3BDb21tb24iABIzCgRQaW5nEhMuUnBj",
            "UHJvdG8uUmVxQ29tbW9uGhQuUnBjUHJvdG8uUmVzcENvbW1vbiIAEjoKC1Jl",
            "Z2lzdGVyQXBwEhMuUnBjUHJvdG8uUmVxQ29tbW9uGhQuUnBjUHJvdG8uUmVz",
            "cENvbW1vbiIAEj8KDlNhdmVQcmVSZWdEYXRhEhUuUnBjUHJvdG8uUmVxQnl0",
            "ZURhdGEaFC5ScGNQcm90by5SZXNwQ29tbW9uIgASPgoOUmVnaXN0ZXJlZElu",
            "Zm8SEy5ScGNQcm90by5SZXFDb21tb24aFS5ScGNQcm90by5SZXNwUmVnSW5m",
            "byIAEkMKD0dldEd1YXJkUGx1Z2lucxITLlJwY1Byb3RvLlJlcUNvbW1vbhoZ",
            "LlJwY1Byb3RvLlJlc3BQbHVnaW5zTGlzdCIAEkAKEVN0YXJ0R3VhcmRQbHVn",
            "aW5zEhMuUnBjUHJvdG8uUmVxQ29tbW9uGhQuUnBjUHJvdG8uUmVzcENvbW1v",
            "biIAEkYKEEdldFBsdWdpbnNTdGF0dXMSEy5ScGNQcm90by5SZXFDb21tb24a",
            "Gy5ScGNQcm90by5SZXNwUGx1Z2luc1N0YXR1cyIAEkkKEFN5bmNQbHVnaW5T",
            "dGF0dXMSHS5ScGNQcm90by5SZXFQbHVnaW5TdGF0dXNJbmZvGhQuUnBjUHJv",
            "dG8uUmVzcENvbW1vbiIAQitaHnN0YXJ3b29kZC5uZXQvb2F2Q29tbS9ScGNQ",
            "cm90b6oCCFJwY1Byb3RvYgZwcm90bzM="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.PLUGIN_DEFINE), global::RpcProto.PLUGIN_DEFINE.Parser, new[]{ "PluginId", "PluginExeName", "IconName", "PluginName", "Description", "MutexName", "RelativePath", "Params", "IsStandalone", "Host" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.PLUGINITEMCONTENT), global::RpcProto.PLUGINITEMCONTENT.Parser, new[]{ "PluginDefine", "IconPath", "ExePath", "AutoStart", "IsRunning", "StateText" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.PLUGINSTATUSINFO), global::RpcProto.PLUGINSTATUSINFO.Parser, new[]{ "PluginID", "PluginExeName", "Version", "AutoStart", "IsRunning", "LastSyncSecond" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.REGINFO), global::RpcProto.REGINFO.Parser, new[]{ "IsRegistered", "UserName", "ExpiredDate", "PhoneNum", "AuthLimit", "Seed", "AuthType" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.ReqCommon), global::RpcProto.ReqCommon.Parser, new[]{ "ClientID" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.RespCommon), global::RpcProto.RespCommon.Parser, new[]{ "Code", "Message", "Data" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.ReqConnect), global::RpcProto.ReqConnect.Parser, new[]{ "ClientID", "ClientVer" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.RespConnect), global::RpcProto.RespConnect.Parser, new[]{ "RespCode", "ServerSate", "IsRunAsAdmin", "ServerPid", "RegInfo", "Message", "ServerVer" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.ReqScanFile), global::RpcProto.ReqScanFile.Parser, new[]{ "FilePath" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.ReqSanMultiPaths), global::RpcProto.ReqSanMultiPaths.Parser, new[]{ "PathList" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.ReqByteData), global::RpcProto.ReqByteData.Parser, new[]{ "Data" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.RespScanFile), global::RpcProto.RespScanFile.Parser, new[]{ "FilePath", "FileHash", "FileType", "WbgState", "VirusName", "SignFromSource", "Action", "CleanState", "ExtendType", "ExtendSubType", "ExtendInfo" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.ReqCleanFile), global::RpcProto.ReqCleanFile.Parser, new[]{ "FilePath", "VirusName" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.RespCleanFile), global::RpcProto.RespCleanFile.Parser, new[]{ "FilePath", "CleanState", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.ReqExit), global::RpcProto.ReqExit.Parser, new[]{ "ExitTypeID" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.RespServerState), global::RpcProto.RespServerState.Parser, new[]{ "ServerSate", "IsRunAsAdmin" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.ReqFeedBack), global::RpcProto.ReqFeedBack.Parser, new[]{ "Uuid", "AppVer", "DataType", "Data" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.RespRegInfo), global::RpcProto.RespRegInfo.Parser, new[]{ "RegInfo" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.ReqPluginStatusInfo), global::RpcProto.ReqPluginStatusInfo.Parser, new[]{ "PluginStatusInfo" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.RespPluginsStatus), global::RpcProto.RespPluginsStatus.Parser, new[]{ "PluginStatusInfoList" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::RpcProto.RespPluginsList), global::RpcProto.RespPluginsList.Parser, new[]{ "PluginsList" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
