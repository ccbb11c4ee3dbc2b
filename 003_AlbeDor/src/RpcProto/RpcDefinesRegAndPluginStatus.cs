/*
 * Defines four protobuf message classes in the RpcProto namespace, each holding one field with
 * number 1. RespRegInfo and ReqPluginStatusInfo carry one nested REGINFO or PLUGINSTATUSINFO
 * message, while RespPluginsStatus and RespPluginsList carry repeated lists of PLUGINSTATUSINFO or
 * PLUGINITEMCONTENT. Each class takes its schema from RpcDefinesReflection.Descriptor by a fixed
 * index. Stream reads and writes pass through the Google.Protobuf buffer path
 * (ReadRawMessage/WriteRawMessage) into the explicit IBufferMessage methods. Any field whose tag
 * is not 10 is kept in an UnknownFieldSet, so it survives a parse-and-write round trip, and
 * copying, equality and hashing include those unknown fields. Three warnings are turned off here
 * for the whole file and turned back on at its end.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace RpcProto {

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public sealed partial class RespRegInfo : pb::IMessage<RespRegInfo>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The parser is shared by all callers. Its factory makes an empty RespRegInfo, and parsing
    /// then fills it, so each parse returns a new instance.
    /// </summary>
    private static readonly pb::MessageParser<RespRegInfo> _parser = new pb::MessageParser<RespRegInfo>(() => new RespRegInfo());
    /// <summary>
    /// Holds fields whose tags this class does not recognise. It stays null until one is read or
    /// merged, which is why every use below checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// This partial method has no body in this file. If no other part of the class implements it,
    /// the call in the constructor is dropped by C# and does nothing.
    /// </summary>
    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<RespRegInfo> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 17 selects this message from the RpcDefinesReflection file descriptor. It must match
      // this message's position there, or reflection and JSON formatting would use another
      // message's schema.
      get { return global::RpcProto.RpcDefinesReflection.Descriptor.MessageTypes[17]; }
    }

    /// <summary>
    /// Explicit interface member that returns the same static descriptor, so code holding only an
    /// IMessage sees the same schema.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public RespRegInfo() {
      OnConstruction();
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public RespRegInfo(RespRegInfo other) : this() {
      // The nested REGINFO is cloned rather than shared, so later edits to the copy do not reach
      // the source. A null field stays null.
      RegInfo = other.regInfo_ != null ? other.RegInfo.Clone() : null;
      // The unknown fields are copied as well, so unrecognised data from the source is carried
      // into the clone and written out again later.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public RespRegInfo Clone() {
      return new RespRegInfo(this);
    }

    /// <summary>Field number for the "RegInfo" field.</summary>
    public const int RegInfoFieldNumber = 1;
    /// <summary>
    /// Presence is shown by null: a null value means field 1 is absent and will not be serialized
    /// or counted in the size.
    /// </summary>
    private global::RpcProto.REGINFO regInfo_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::RpcProto.REGINFO RegInfo {
      get { return regInfo_; }
      set {
        // The setter accepts null, which clears the field so that it is left out of the output.
        regInfo_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      // The `as` cast yields null for any other type or for null, and the typed Equals then
      // returns false.
      return Equals(other as RespRegInfo);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(RespRegInfo other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two nulls as equal and otherwise calls REGINFO's own Equals, so the
      // nested messages are compared by content, not by reference.
      if (!object.Equals(RegInfo, other.RegInfo)) return false;
      // Unknown fields count too, so two messages with equal RegInfo but different unrecognised
      // data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // The hash starts at 1 and XORs in each part that is present. An empty message therefore
      // hashes to 1, and messages that are equal by Equals produce the same hash.
      int hash = 1;
      if (regInfo_ != null) hash ^= RegInfo.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON text for logs and debugging, not for the wire format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to the buffer-based writer, which calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (regInfo_ != null) {
        // Tag 10 is (field number 1 << 3) | wire type 2, the length-delimited key used for an
        // embedded message in field 1.
        output.WriteRawTag(10);
        // Writes the nested message's length as a varint, then its bytes.
        output.WriteMessage(RegInfo);
      }
      if (_unknownFields != null) {
        // Unknown fields are written after the known field, so unrecognised data is passed on
        // unchanged.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (regInfo_ != null) {
        // One byte is counted for tag 10, plus ComputeMessageSize, which includes the varint
        // length prefix. For a 5-byte REGINFO that is 1 + (1 + 5) = 7, and it must agree with what
        // InternalWriteTo emits.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(RegInfo);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(RespRegInfo other) {
      // Merging from null leaves this message unchanged.
      if (other == null) {
        return;
      }
      // A present nested message is merged field by field into the existing one rather than
      // replacing it. An empty REGINFO is created first when this side has none.
      if (other.regInfo_ != null) {
        if (regInfo_ == null) {
          RegInfo = new global::RpcProto.REGINFO();
        }
        RegInfo.MergeFrom(other.RegInfo);
      }
      // Unknown fields from the other message are added to this one's set, which may still be null
      // before the call.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Parsing merges into the current contents, so calling this on a message that already has
      // data combines the two rather than resetting it.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0)
      if (tag == 10) {
        // If field 1 occurs more than once, each later occurrence merges into the same instance
        // instead of replacing it.
        if (regInfo_ == null) {
          RegInfo = new global::RpcProto.REGINFO();
        }
        input.ReadMessage(RegInfo);
      } else {
        // Every other tag, including field 1 with a different wire type, is kept through
        // MergeFieldFrom rather than dropped.
        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
      }
    }
  }

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public sealed partial class ReqPluginStatusInfo : pb::IMessage<ReqPluginStatusInfo>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The shared parser creates an empty ReqPluginStatusInfo for each parse.
    /// </summary>
    private static readonly pb::MessageParser<ReqPluginStatusInfo> _parser = new pb::MessageParser<ReqPluginStatusInfo>(() => new ReqPluginStatusInfo());
    /// <summary>
    /// Stays null until an unrecognised field is read or merged.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<ReqPluginStatusInfo> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 18 must match this message's position in the RpcDefinesReflection file descriptor.
      get { return global::RpcProto.RpcDefinesReflection.Descriptor.MessageTypes[18]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public ReqPluginStatusInfo() {
      OnConstruction();
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public ReqPluginStatusInfo(ReqPluginStatusInfo other) : this() {
      // The PLUGINSTATUSINFO is cloned, so the copy and the source can be changed independently. A
      // null field stays null.
      PluginStatusInfo = other.pluginStatusInfo_ != null ? other.PluginStatusInfo.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public ReqPluginStatusInfo Clone() {
      return new ReqPluginStatusInfo(this);
    }

    /// <summary>Field number for the "PluginStatusInfo" field.</summary>
    public const int PluginStatusInfoFieldNumber = 1;
    /// <summary>
    /// A null value means field 1 is absent. No default instance is created until a merge or parse
    /// needs one.
    /// </summary>
    private global::RpcProto.PLUGINSTATUSINFO pluginStatusInfo_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::RpcProto.PLUGINSTATUSINFO PluginStatusInfo {
      get { return pluginStatusInfo_; }
      set {
        pluginStatusInfo_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ReqPluginStatusInfo);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(ReqPluginStatusInfo other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Two null fields count as equal; otherwise PLUGINSTATUSINFO's own Equals compares them by
      // content.
      if (!object.Equals(PluginStatusInfo, other.PluginStatusInfo)) return false;
      // Equality also requires matching unknown fields.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // An absent field adds nothing to the hash, so an empty message hashes to 1.
      if (pluginStatusInfo_ != null) hash ^= PluginStatusInfo.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (pluginStatusInfo_ != null) {
        // Tag 10 marks field 1 as length-delimited, followed by the length and the nested message.
        output.WriteRawTag(10);
        output.WriteMessage(PluginStatusInfo);
      }
      if (_unknownFields != null) {
        // Unrecognised fields are written last, without change.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (pluginStatusInfo_ != null) {
        // One tag byte plus the prefixed nested size; this must match InternalWriteTo byte for
        // byte.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PluginStatusInfo);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(ReqPluginStatusInfo other) {
      if (other == null) {
        return;
      }
      // The other message's PLUGINSTATUSINFO is merged into this one's, and an empty instance is
      // created here first if needed.
      if (other.pluginStatusInfo_ != null) {
        if (pluginStatusInfo_ == null) {
          PluginStatusInfo = new global::RpcProto.PLUGINSTATUSINFO();
        }
        PluginStatusInfo.MergeFrom(other.PluginStatusInfo);
      }
      // Unknown fields of both messages are combined.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Delegates to InternalMergeFrom through the buffer-based reader. Existing contents are kept
      // and merged.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // The loop runs until ReadTag reports the end of input with 0.
      while ((tag = input.ReadTag()) != 0)
      if (tag == 10) {
        // Repeated occurrences of field 1 merge into one instance.
        if (pluginStatusInfo_ == null) {
          PluginStatusInfo = new global::RpcProto.PLUGINSTATUSINFO();
        }
        input.ReadMessage(PluginStatusInfo);
      } else {
        // Tags other than 10 go into the unknown field set so that they are written out again.
        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
      }
    }
  }

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public sealed partial class RespPluginsStatus : pb::IMessage<RespPluginsStatus>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The shared parser builds an empty RespPluginsStatus with an empty list for each parse.
    /// </summary>
    private static readonly pb::MessageParser<RespPluginsStatus> _parser = new pb::MessageParser<RespPluginsStatus>(() => new RespPluginsStatus());
    private pb::UnknownFieldSet _unknownFields;

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<RespPluginsStatus> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 19 must match this message's position in the RpcDefinesReflection file descriptor.
      get { return global::RpcProto.RpcDefinesReflection.Descriptor.MessageTypes[19]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public RespPluginsStatus() {
      OnConstruction();
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public RespPluginsStatus(RespPluginsStatus other) : this() {
      // RepeatedField.Clone clones each message element, so the copy's list and its items are
      // independent of the source.
      pluginStatusInfoList_ = other.pluginStatusInfoList_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public RespPluginsStatus Clone() {
      return new RespPluginsStatus(this);
    }

    /// <summary>Field number for the "PluginStatusInfoList" field.</summary>
    public const int PluginStatusInfoListFieldNumber = 1;
    /// <summary>
    /// This codec ties tag 10 to PLUGINSTATUSINFO.Parser and is used to write, size and read every
    /// element. Its tag must agree with the tag checked in InternalMergeFrom.
    /// </summary>
    private static readonly pb::FieldCodec<global::RpcProto.PLUGINSTATUSINFO> _repeated_pluginStatusInfoList_codec
        = pb::FieldCodec.ForMessage(10, global::RpcProto.PLUGINSTATUSINFO.Parser);
    /// <summary>
    /// The list is readonly and never null, and the property has no setter, so callers change it
    /// only through Add, Clear and similar calls. An empty list serializes to nothing.
    /// </summary>
    private readonly pbc::RepeatedField<global::RpcProto.PLUGINSTATUSINFO> pluginStatusInfoList_ = new pbc::RepeatedField<global::RpcProto.PLUGINSTATUSINFO>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public pbc::RepeatedField<global::RpcProto.PLUGINSTATUSINFO> PluginStatusInfoList {
      // Returns the live list, so changes made through it change this message directly.
      get { return pluginStatusInfoList_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as RespPluginsStatus);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(RespPluginsStatus other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // RepeatedField.Equals compares counts and then the elements in order, so the same items in
      // a different order are not equal.
      if(!pluginStatusInfoList_.Equals(other.pluginStatusInfoList_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Always XORed in, because the list is never null. Element order affects the list's hash.
      hash ^= pluginStatusInfoList_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each element is written as its own tag 10, length and body. An empty list writes no bytes.
      pluginStatusInfoList_.WriteTo(ref output, _repeated_pluginStatusInfoList_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // Each element costs one tag byte, its varint length and its body. Two elements of 3 and 4
      // bytes give (1+1+3) + (1+1+4) = 11.
      size += pluginStatusInfoList_.CalculateSize(_repeated_pluginStatusInfoList_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(RespPluginsStatus other) {
      if (other == null) {
        return;
      }
      // Merging appends the other message's elements after the existing ones; it does not merge
      // them by position.
      pluginStatusInfoList_.Add(other.pluginStatusInfoList_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads through InternalMergeFrom, so the parsed elements are appended to any already in the
      // list.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      if (tag == 10) {
        // AddEntriesFrom reads elements while tag 10 is next and appends them in wire order.
        pluginStatusInfoList_.AddEntriesFrom(ref input, _repeated_pluginStatusInfoList_codec);
      } else {
        // Other tags are kept as unknown fields.
        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
      }
    }
  }

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public sealed partial class RespPluginsList : pb::IMessage<RespPluginsList>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The shared parser creates an empty RespPluginsList for each parse.
    /// </summary>
    private static readonly pb::MessageParser<RespPluginsList> _parser = new pb::MessageParser<RespPluginsList>(() => new RespPluginsList());
    private pb::UnknownFieldSet _unknownFields;

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<RespPluginsList> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 20 must match this message's position in the RpcDefinesReflection file descriptor.
      get { return global::RpcProto.RpcDefinesReflection.Descriptor.MessageTypes[20]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public RespPluginsList() {
      OnConstruction();
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public RespPluginsList(RespPluginsList other) : this() {
      // The list is cloned element by element, so the new message does not share items with the
      // source.
      pluginsList_ = other.pluginsList_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public RespPluginsList Clone() {
      return new RespPluginsList(this);
    }

    /// <summary>Field number for the "PluginsList" field.</summary>
    public const int PluginsListFieldNumber = 1;
    /// <summary>
    /// Pairs tag 10 with PLUGINITEMCONTENT.Parser for writing, sizing and reading each list
    /// element.
    /// </summary>
    private static readonly pb::FieldCodec<global::RpcProto.PLUGINITEMCONTENT> _repeated_pluginsList_codec
        = pb::FieldCodec.ForMessage(10, global::RpcProto.PLUGINITEMCONTENT.Parser);
    /// <summary>
    /// The list is never null and cannot be replaced, only changed in place. When it is empty,
    /// field 1 does not appear in the output.
    /// </summary>
    private readonly pbc::RepeatedField<global::RpcProto.PLUGINITEMCONTENT> pluginsList_ = new pbc::RepeatedField<global::RpcProto.PLUGINITEMCONTENT>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public pbc::RepeatedField<global::RpcProto.PLUGINITEMCONTENT> PluginsList {
      get { return pluginsList_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as RespPluginsList);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(RespPluginsList other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Lists are equal only with the same count and pairwise equal elements in the same order.
      if(!pluginsList_.Equals(other.pluginsList_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // The list's hash is always included; unknown fields are added only when present.
      hash ^= pluginsList_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Writes one tag-10 record per PLUGINITEMCONTENT, in list order.
      pluginsList_.WriteTo(ref output, _repeated_pluginsList_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // Adds the tag, length prefix and body size of each element; an empty list adds 0.
      size += pluginsList_.CalculateSize(_repeated_pluginsList_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(RespPluginsList other) {
      if (other == null) {
        return;
      }
      // The other list's elements are appended at the end, so merging twice adds them twice.
      pluginsList_.Add(other.pluginsList_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Starts buffer-based parsing into this instance, which keeps its current contents.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      if (tag == 10) {
        // Reads the run of consecutive tag-10 entries, parsing each with PLUGINITEMCONTENT.Parser,
        // and appends them.
        pluginsList_.AddEntriesFrom(ref input, _repeated_pluginsList_codec);
      } else {
        // Unrecognised tags are stored and written out again on serialization.
        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
      }
    }
  }

}

#endregion


#pragma warning restore 1591, 0612, 3021
