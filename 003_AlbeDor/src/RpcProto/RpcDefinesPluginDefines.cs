/*
 * Defines two protobuf messages that describe plugins. One is a flat record of ten fields naming
 * and locating a plugin. The other wraps one such record together with paths, an auto-start flag,
 * a running flag and a state string. Each class writes only fields that differ from their default,
 * followed by any unknown fields kept from parsing, and CalculateSize must add up to exactly those
 * bytes. Parsing reads tags until the input ends, assigning known fields and storing the rest.
 * Merging copies only non-default values, and the item message merges its nested record field by
 * field rather than replacing it.
 */
using System;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace RpcProto
{
    /// <summary>
    /// 插件定义消息
    /// </summary>
    public sealed class PLUGIN_DEFINE : IMessage<PLUGIN_DEFINE>, IEquatable<PLUGIN_DEFINE>, IDeepCloneable<PLUGIN_DEFINE>, IBufferMessage
    {
        /// <summary>
        /// Each wire tag used below is the field number shifted left three bits plus the wire type:
        /// string field 1 gives (1&lt;&lt;3)|2 = 10, and bool field 9 gives (9&lt;&lt;3)|0 = 72.
        /// </summary>
        public const int PluginIdFieldNumber = 1;
        public const int PluginExeNameFieldNumber = 2;
        public const int IconNameFieldNumber = 3;
        public const int PluginNameFieldNumber = 4;
        public const int DescriptionFieldNumber = 5;
        public const int MutexNameFieldNumber = 6;
        public const int RelativePathFieldNumber = 7;
        public const int ParamsFieldNumber = 8;
        public const int IsStandaloneFieldNumber = 9;
        public const int HostFieldNumber = 10;

        /// <summary>
        /// One shared parser whose factory creates an empty instance that parsing then fills.
        /// </summary>
        private static readonly MessageParser<PLUGIN_DEFINE> _parser = new MessageParser<PLUGIN_DEFINE>(() => new PLUGIN_DEFINE());

        /// <summary>
        /// Keeps fields whose tags this class does not recognize, so they survive a parse-and-write
        /// round trip; stays null until such a field is read.
        /// </summary>
        private UnknownFieldSet _unknownFields;
        /// <summary>
        /// String fields start as empty strings rather than null, which lets the Length checks
        /// below run without null tests; the setters keep this true by rejecting null.
        /// </summary>
        private string pluginId_ = "";
        private string pluginExeName_ = "";
        private string iconName_ = "";
        private string pluginName_ = "";
        private string description_ = "";
        private string mutexName_ = "";
        private string relativePath_ = "";
        private string params_ = "";
        private bool isStandalone_;
        private string host_ = "";

        public static MessageParser<PLUGIN_DEFINE> Parser
        {
            get { return _parser; }
        }

        public static MessageDescriptor Descriptor
        {
            // The descriptor is found by position 0 in the file's message list, so this message
            // must stay first there.
            get { return RpcDefinesReflection.Descriptor.MessageTypes[0]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public PLUGIN_DEFINE()
        {
        }

        /// <summary>
        /// Strings are immutable, so copying references yields an independent copy; only the
        /// unknown field set needs an explicit clone.
        /// </summary>
        public PLUGIN_DEFINE(PLUGIN_DEFINE other) : this()
        {
            pluginId_ = other.pluginId_;
            pluginExeName_ = other.pluginExeName_;
            iconName_ = other.iconName_;
            pluginName_ = other.pluginName_;
            description_ = other.description_;
            mutexName_ = other.mutexName_;
            relativePath_ = other.relativePath_;
            params_ = other.params_;
            isStandalone_ = other.isStandalone_;
            host_ = other.host_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        /// <summary>
        /// Deep copy through the copy constructor above.
        /// </summary>
        public PLUGIN_DEFINE Clone()
        {
            return new PLUGIN_DEFINE(this);
        }

        /// <summary>插件编号，用于注册到中心</summary>
        public string PluginId
        {
            get { return pluginId_; }
            // CheckNotNull throws on null, so assigning the empty string is the only way to clear
            // this field.
            set { pluginId_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>插件的可执行文件名</summary>
        public string PluginExeName
        {
            get { return pluginExeName_; }
            set { pluginExeName_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>插件的图标</summary>
        public string IconName
        {
            get { return iconName_; }
            set { iconName_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>插件名称</summary>
        public string PluginName
        {
            get { return pluginName_; }
            set { pluginName_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>插件的描述</summary>
        public string Description
        {
            get { return description_; }
            set { description_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>插件进程实例唯一锁名</summary>
        public string MutexName
        {
            get { return mutexName_; }
            set { mutexName_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>插件路径</summary>
        public string RelativePath
        {
            get { return relativePath_; }
            set { relativePath_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public string Params
        {
            get { return params_; }
            set { params_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>是否单独启动</summary>
        public bool IsStandalone
        {
            get { return isStandalone_; }
            set { isStandalone_ = value; }
        }

        public string Host
        {
            get { return host_; }
            set { host_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public override bool Equals(object other)
        {
            // The as cast yields null for any other type, which the typed Equals treats as
            // unequal.
            return Equals(other as PLUGIN_DEFINE);
        }

        /// <summary>
        /// Compares every field by value and then the unknown fields, so two messages differ if one
        /// carries unknown fields the other lacks, even when all known fields match.
        /// </summary>
        public bool Equals(PLUGIN_DEFINE other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            if (PluginId != other.PluginId) return false;
            if (PluginExeName != other.PluginExeName) return false;
            if (IconName != other.IconName) return false;
            if (PluginName != other.PluginName) return false;
            if (Description != other.Description) return false;
            if (MutexName != other.MutexName) return false;
            if (RelativePath != other.RelativePath) return false;
            if (Params != other.Params) return false;
            if (IsStandalone != other.IsStandalone) return false;
            if (Host != other.Host) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            // Starts at 1 and XORs in hashes only of fields holding non-default values, so a
            // message with all defaults and no unknown fields hashes to 1.
            int hash = 1;
            if (PluginId.Length != 0) hash ^= PluginId.GetHashCode();
            if (PluginExeName.Length != 0) hash ^= PluginExeName.GetHashCode();
            if (IconName.Length != 0) hash ^= IconName.GetHashCode();
            if (PluginName.Length != 0) hash ^= PluginName.GetHashCode();
            if (Description.Length != 0) hash ^= Description.GetHashCode();
            if (MutexName.Length != 0) hash ^= MutexName.GetHashCode();
            if (RelativePath.Length != 0) hash ^= RelativePath.GetHashCode();
            if (Params.Length != 0) hash ^= Params.GetHashCode();
            if (IsStandalone) hash ^= IsStandalone.GetHashCode();
            if (Host.Length != 0) hash ^= Host.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // Produces JSON text for diagnostics, not the binary wire form.
            return JsonFormatter.ToDiagnosticString(this);
        }

        public void WriteTo(CodedOutputStream output)
        {
            // Hands off to the library's buffer writer, which calls InternalWriteTo below.
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// A field at its default (empty string or false) writes nothing, so a receiver reads it
        /// back as that default. Fields go out in field-number order, followed by the stored
        /// unknown fields.
        /// </summary>
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (PluginId.Length != 0)
            {
                output.WriteRawTag(10);
                output.WriteString(PluginId);
            }
            if (PluginExeName.Length != 0)
            {
                output.WriteRawTag(18);
                output.WriteString(PluginExeName);
            }
            if (IconName.Length != 0)
            {
                output.WriteRawTag(26);
                output.WriteString(IconName);
            }
            if (PluginName.Length != 0)
            {
                output.WriteRawTag(34);
                output.WriteString(PluginName);
            }
            if (Description.Length != 0)
            {
                output.WriteRawTag(42);
                output.WriteString(Description);
            }
            if (MutexName.Length != 0)
            {
                output.WriteRawTag(50);
                output.WriteString(MutexName);
            }
            if (RelativePath.Length != 0)
            {
                output.WriteRawTag(58);
                output.WriteString(RelativePath);
            }
            if (Params.Length != 0)
            {
                output.WriteRawTag(66);
                output.WriteString(Params);
            }
            if (IsStandalone)
            {
                // Only true is ever written here, as tag 72 followed by the single varint byte 1.
                output.WriteRawTag(72);
                output.WriteBool(IsStandalone);
            }
            if (Host.Length != 0)
            {
                output.WriteRawTag(82);
                output.WriteString(Host);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        public int CalculateSize()
        {
            // Must agree byte for byte with InternalWriteTo. Every tag fits in one byte because
            // all field numbers are below 16, hence the leading 1. ComputeStringSize adds a length
            // prefix to the UTF-8 bytes, so "abc" gives 1 + 3 = 4, and with the tag that makes 5.
            int size = 0;
            if (PluginId.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(PluginId);
            if (PluginExeName.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(PluginExeName);
            if (IconName.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(IconName);
            if (PluginName.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(PluginName);
            if (Description.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Description);
            if (MutexName.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(MutexName);
            if (RelativePath.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(RelativePath);
            if (Params.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Params);
            // A true bool costs one tag byte plus one varint byte.
            if (IsStandalone) size += 2;
            if (Host.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Host);
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        public void MergeFrom(PLUGIN_DEFINE other)
        {
            // Only non-default values in the source overwrite this message, so a merge cannot
            // reset a field to empty or false; a null source leaves this message unchanged.
            if (other == null)
                return;
            if (other.PluginId.Length != 0) PluginId = other.PluginId;
            if (other.PluginExeName.Length != 0) PluginExeName = other.PluginExeName;
            if (other.IconName.Length != 0) IconName = other.IconName;
            if (other.PluginName.Length != 0) PluginName = other.PluginName;
            if (other.Description.Length != 0) Description = other.Description;
            if (other.MutexName.Length != 0) MutexName = other.MutexName;
            if (other.RelativePath.Length != 0) RelativePath = other.RelativePath;
            if (other.Params.Length != 0) Params = other.Params;
            if (other.IsStandalone) IsStandalone = other.IsStandalone;
            if (other.Host.Length != 0) Host = other.Host;
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            // Reads through the library's buffer parser, which calls InternalMergeFrom below.
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            // Loops until ReadTag returns 0 at the end of the input. A field that appears twice
            // keeps its last value. Existing values are not cleared first, so parsing into a
            // filled message merges into it.
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    case 10:
                        PluginId = input.ReadString();
                        break;
                    case 18:
                        PluginExeName = input.ReadString();
                        break;
                    case 26:
                        IconName = input.ReadString();
                        break;
                    case 34:
                        PluginName = input.ReadString();
                        break;
                    case 42:
                        Description = input.ReadString();
                        break;
                    case 50:
                        MutexName = input.ReadString();
                        break;
                    case 58:
                        RelativePath = input.ReadString();
                        break;
                    case 66:
                        Params = input.ReadString();
                        break;
                    case 72:
                        IsStandalone = input.ReadBool();
                        break;
                    case 82:
                        Host = input.ReadString();
                        break;
                    default:
                        // Any other tag, including a known field number with an unexpected wire
                        // type, is stored and later written back out unchanged.
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// 插件项消息，保存插件的定义及运行信息
    /// </summary>
    public sealed class PLUGINITEMCONTENT : IMessage<PLUGINITEMCONTENT>, IEquatable<PLUGINITEMCONTENT>, IDeepCloneable<PLUGINITEMCONTENT>, IBufferMessage
    {
        /// <summary>
        /// The nested record is field 1, length-delimited, tag (1&lt;&lt;3)|2 = 10; the bools at
        /// fields 4 and 5 use tags 32 and 40.
        /// </summary>
        public const int PluginDefineFieldNumber = 1;
        public const int IconPathFieldNumber = 2;
        public const int ExePathFieldNumber = 3;
        public const int AutoStartFieldNumber = 4;
        public const int IsRunningFieldNumber = 5;
        public const int StateTextFieldNumber = 6;

        private static readonly MessageParser<PLUGINITEMCONTENT> _parser = new MessageParser<PLUGINITEMCONTENT>(() => new PLUGINITEMCONTENT());

        private UnknownFieldSet _unknownFields;
        /// <summary>
        /// Unlike the string fields, this starts null and its setter accepts null; null means the
        /// field is absent and is neither written nor counted.
        /// </summary>
        private PLUGIN_DEFINE pluginDefine_;
        private string iconPath_ = "";
        private string exePath_ = "";
        private bool autoStart_;
        private bool isRunning_;
        private string stateText_ = "";

        public static MessageParser<PLUGINITEMCONTENT> Parser
        {
            get { return _parser; }
        }

        public static MessageDescriptor Descriptor
        {
            // Found by position 1 in the file's message list, so this message must stay second
            // there.
            get { return RpcDefinesReflection.Descriptor.MessageTypes[1]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public PLUGINITEMCONTENT()
        {
        }

        public PLUGINITEMCONTENT(PLUGINITEMCONTENT other) : this()
        {
            // The nested record is cloned rather than shared, so changes to the copy's
            // PluginDefine do not reach the original.
            pluginDefine_ = other.pluginDefine_ != null ? other.pluginDefine_.Clone() : null;
            iconPath_ = other.iconPath_;
            exePath_ = other.exePath_;
            autoStart_ = other.autoStart_;
            isRunning_ = other.isRunning_;
            stateText_ = other.stateText_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public PLUGINITEMCONTENT Clone()
        {
            return new PLUGINITEMCONTENT(this);
        }

        public PLUGIN_DEFINE PluginDefine
        {
            get { return pluginDefine_; }
            set { pluginDefine_ = value; }
        }

        public string IconPath
        {
            get { return iconPath_; }
            set { iconPath_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public string ExePath
        {
            get { return exePath_; }
            set { exePath_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public bool AutoStart
        {
            get { return autoStart_; }
            set { autoStart_ = value; }
        }

        public bool IsRunning
        {
            get { return isRunning_; }
            set { isRunning_ = value; }
        }

        public string StateText
        {
            get { return stateText_; }
            set { stateText_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        public override bool Equals(object other)
        {
            return Equals(other as PLUGINITEMCONTENT);
        }

        public bool Equals(PLUGINITEMCONTENT other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            // Static object.Equals handles null on either side and otherwise uses the record's
            // value equality.
            if (!Equals(PluginDefine, other.PluginDefine)) return false;
            if (IconPath != other.IconPath) return false;
            if (ExePath != other.ExePath) return false;
            if (AutoStart != other.AutoStart) return false;
            if (IsRunning != other.IsRunning) return false;
            if (StateText != other.StateText) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            int hash = 1;
            if (pluginDefine_ != null) hash ^= PluginDefine.GetHashCode();
            if (IconPath.Length != 0) hash ^= IconPath.GetHashCode();
            if (ExePath.Length != 0) hash ^= ExePath.GetHashCode();
            if (AutoStart) hash ^= AutoStart.GetHashCode();
            if (IsRunning) hash ^= IsRunning.GetHashCode();
            if (StateText.Length != 0) hash ^= StateText.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            // A non-null but empty PluginDefine still writes tag 10 and a zero length byte, so its
            // presence survives on the wire even when all its fields are at their defaults.
            if (pluginDefine_ != null)
            {
                output.WriteRawTag(10);
                output.WriteMessage(PluginDefine);
            }
            if (IconPath.Length != 0)
            {
                output.WriteRawTag(18);
                output.WriteString(IconPath);
            }
            if (ExePath.Length != 0)
            {
                output.WriteRawTag(26);
                output.WriteString(ExePath);
            }
            if (AutoStart)
            {
                output.WriteRawTag(32);
                output.WriteBool(AutoStart);
            }
            if (IsRunning)
            {
                output.WriteRawTag(40);
                output.WriteBool(IsRunning);
            }
            if (StateText.Length != 0)
            {
                output.WriteRawTag(50);
                output.WriteString(StateText);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        public int CalculateSize()
        {
            int size = 0;
            // ComputeMessageSize adds a length prefix to the nested record's own CalculateSize;
            // for an empty record that is 1, giving 2 bytes with the tag.
            if (pluginDefine_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(PluginDefine);
            if (IconPath.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(IconPath);
            if (ExePath.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(ExePath);
            // Each true flag costs a tag byte plus one value byte.
            if (AutoStart) size += 2;
            if (IsRunning) size += 2;
            if (StateText.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(StateText);
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        public void MergeFrom(PLUGINITEMCONTENT other)
        {
            // The nested record is merged field by field into the existing one, which is created
            // first if absent, so values the source lacks are kept.
            if (other == null)
                return;
            if (other.pluginDefine_ != null)
            {
                if (pluginDefine_ == null)
                {
                    PluginDefine = new PLUGIN_DEFINE();
                }
                PluginDefine.MergeFrom(other.PluginDefine);
            }
            if (other.IconPath.Length != 0) IconPath = other.IconPath;
            if (other.ExePath.Length != 0) ExePath = other.ExePath;
            if (other.AutoStart) AutoStart = other.AutoStart;
            if (other.IsRunning) IsRunning = other.IsRunning;
            if (other.StateText.Length != 0) StateText = other.StateText;
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    case 10:
                        // A repeated tag 10 merges into the existing nested record instead of
                        // replacing it, so fields set by an earlier occurrence remain unless
                        // overwritten.
                        if (pluginDefine_ == null)
                        {
                            PluginDefine = new PLUGIN_DEFINE();
                        }
                        input.ReadMessage(PluginDefine);
                        break;
                    case 18:
                        IconPath = input.ReadString();
                        break;
                    case 26:
                        ExePath = input.ReadString();
                        break;
                    case 32:
                        AutoStart = input.ReadBool();
                        break;
                    case 40:
                        IsRunning = input.ReadBool();
                        break;
                    case 50:
                        StateText = input.ReadString();
                        break;
                    default:
                        // Unrecognized tags are kept exactly as in the record parser, so they are
                        // written back out after the known fields.
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }
}
