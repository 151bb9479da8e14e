using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer
{
    [DebuggerDisplay("{ToString(),nq}")]
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public sealed class PlayCommandParameters : IMessage<PlayCommandParameters>, IMessage, IEquatable<PlayCommandParameters>, IDeepCloneable<PlayCommandParameters>, IBufferMessage
    {
        private static readonly MessageParser<PlayCommandParameters> _parser = new MessageParser<PlayCommandParameters>(() => new PlayCommandParameters());

        private static readonly uint Param1DefaultValue = 0u;
        private static readonly uint Param2DefaultValue = 0u;
        private static readonly uint HapticPatternDefaultValue = 0u;

        public const int Param1FieldNumber = 1;
        public const int Param2FieldNumber = 2;
        public const int HapticPatternFieldNumber = 3;

        private UnknownFieldSet _unknownFields;
        private int _hasBits0;
        private uint param1_;
        private uint param2_;
        private uint hapticPattern_;

        public static MessageParser<PlayCommandParameters> Parser
        {
            get { return _parser; }
        }

        public static MessageDescriptor Descriptor
        {
            get { return ZwifthubReflection.Descriptor.MessageTypes[6]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public PlayCommandParameters()
        {
        }

        public PlayCommandParameters(PlayCommandParameters other) : this()
        {
            _hasBits0 = other._hasBits0;
            param1_ = other.param1_;
            param2_ = other.param2_;
            hapticPattern_ = other.hapticPattern_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public PlayCommandParameters Clone()
        {
            return new PlayCommandParameters(this);
        }

        public uint Param1
        {
            get { return (_hasBits0 & 1) != 0 ? param1_ : Param1DefaultValue; }
            set
            {
                _hasBits0 |= 1;
                param1_ = value;
            }
        }

        public bool HasParam1
        {
            get { return (_hasBits0 & 1) != 0; }
        }

        public void ClearParam1()
        {
            _hasBits0 &= ~1;
        }

        public uint Param2
        {
            get { return (_hasBits0 & 2) != 0 ? param2_ : Param2DefaultValue; }
            set
            {
                _hasBits0 |= 2;
                param2_ = value;
            }
        }

        public bool HasParam2
        {
            get { return (_hasBits0 & 2) != 0; }
        }

        public void ClearParam2()
        {
            _hasBits0 &= ~2;
        }

        public uint HapticPattern
        {
            get { return (_hasBits0 & 4) != 0 ? hapticPattern_ : HapticPatternDefaultValue; }
            set
            {
                _hasBits0 |= 4;
                hapticPattern_ = value;
            }
        }

        public bool HasHapticPattern
        {
            get { return (_hasBits0 & 4) != 0; }
        }

        public void ClearHapticPattern()
        {
            _hasBits0 &= ~4;
        }

        public override bool Equals(object other)
        {
            return Equals(other as PlayCommandParameters);
        }

        public bool Equals(PlayCommandParameters other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            if (Param1 != other.Param1)
                return false;
            if (Param2 != other.Param2)
                return false;
            if (HapticPattern != other.HapticPattern)
                return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            int hash = 1;
            if (HasParam1)
                hash ^= Param1.GetHashCode();
            if (HasParam2)
                hash ^= Param2.GetHashCode();
            if (HasHapticPattern)
                hash ^= HapticPattern.GetHashCode();
            if (_unknownFields != null)
                hash ^= _unknownFields.GetHashCode();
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
            if (HasParam1)
            {
                output.WriteRawTag(8);
                output.WriteUInt32(Param1);
            }
            if (HasParam2)
            {
                output.WriteRawTag(16);
                output.WriteUInt32(Param2);
            }
            if (HasHapticPattern)
            {
                output.WriteRawTag(24);
                output.WriteUInt32(HapticPattern);
            }
            if (_unknownFields != null)
                _unknownFields.WriteTo(ref output);
        }

        public int CalculateSize()
        {
            int size = 0;
            if (HasParam1)
                size += 1 + CodedOutputStream.ComputeUInt32Size(Param1);
            if (HasParam2)
                size += 1 + CodedOutputStream.ComputeUInt32Size(Param2);
            if (HasHapticPattern)
                size += 1 + CodedOutputStream.ComputeUInt32Size(HapticPattern);
            if (_unknownFields != null)
                size += _unknownFields.CalculateSize();
            return size;
        }

        public void MergeFrom(PlayCommandParameters other)
        {
            if (other == null)
                return;
            if (other.HasParam1)
                Param1 = other.Param1;
            if (other.HasParam2)
                Param2 = other.Param2;
            if (other.HasHapticPattern)
                HapticPattern = other.HapticPattern;
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0u)
            {
                if ((tag & 7u) == 4u)
                    return;
                switch (tag)
                {
                    case 8:
                        Param1 = input.ReadUInt32();
                        break;
                    case 16:
                        Param2 = input.ReadUInt32();
                        break;
                    case 24:
                        HapticPattern = input.ReadUInt32();
                        break;
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }

    [DebuggerDisplay("{ToString(),nq}")]
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public sealed class PlayCommandContents : IMessage<PlayCommandContents>, IMessage, IEquatable<PlayCommandContents>, IDeepCloneable<PlayCommandContents>, IBufferMessage
    {
        private static readonly MessageParser<PlayCommandContents> _parser = new MessageParser<PlayCommandContents>(() => new PlayCommandContents());

        public const int CommandParametersFieldNumber = 1;

        private UnknownFieldSet _unknownFields;
        private PlayCommandParameters commandParameters_;

        public static MessageParser<PlayCommandContents> Parser
        {
            get { return _parser; }
        }

        public static MessageDescriptor Descriptor
        {
            get { return ZwifthubReflection.Descriptor.MessageTypes[7]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public PlayCommandContents()
        {
        }

        public PlayCommandContents(PlayCommandContents other) : this()
        {
            commandParameters_ = other.commandParameters_ != null ? other.commandParameters_.Clone() : null;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public PlayCommandContents Clone()
        {
            return new PlayCommandContents(this);
        }

        public PlayCommandParameters CommandParameters
        {
            get { return commandParameters_; }
            set { commandParameters_ = value; }
        }

        public override bool Equals(object other)
        {
            return Equals(other as PlayCommandContents);
        }

        public bool Equals(PlayCommandContents other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            if (!Equals(CommandParameters, other.CommandParameters))
                return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            int hash = 1;
            if (commandParameters_ != null)
                hash ^= CommandParameters.GetHashCode();
            if (_unknownFields != null)
                hash ^= _unknownFields.GetHashCode();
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
            if (commandParameters_ != null)
            {
                output.WriteRawTag(10);
                output.WriteMessage(CommandParameters);
            }
            if (_unknownFields != null)
                _unknownFields.WriteTo(ref output);
        }

        public int CalculateSize()
        {
            int size = 0;
            if (commandParameters_ != null)
                size += 1 + CodedOutputStream.ComputeMessageSize(CommandParameters);
            if (_unknownFields != null)
                size += _unknownFields.CalculateSize();
            return size;
        }

        public void MergeFrom(PlayCommandContents other)
        {
            if (other == null)
                return;
            if (other.commandParameters_ != null)
            {
                if (commandParameters_ == null)
                    CommandParameters = new PlayCommandParameters();
                CommandParameters.MergeFrom(other.CommandParameters);
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0u)
            {
                if ((tag & 7u) == 4u)
                    return;
                if (tag == 10u)
                {
                    if (commandParameters_ == null)
                        CommandParameters = new PlayCommandParameters();
                    input.ReadMessage(CommandParameters);
                }
                else
                {
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                }
            }
        }
    }

    [DebuggerDisplay("{ToString(),nq}")]
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public sealed class PlayCommand : IMessage<PlayCommand>, IMessage, IEquatable<PlayCommand>, IDeepCloneable<PlayCommand>, IBufferMessage
    {
        private static readonly MessageParser<PlayCommand> _parser = new MessageParser<PlayCommand>(() => new PlayCommand());

        public const int CommandContentsFieldNumber = 2;

        private UnknownFieldSet _unknownFields;
        private PlayCommandContents commandContents_;

        public static MessageParser<PlayCommand> Parser
        {
            get { return _parser; }
        }

        public static MessageDescriptor Descriptor
        {
            get { return ZwifthubReflection.Descriptor.MessageTypes[8]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public PlayCommand()
        {
        }

        public PlayCommand(PlayCommand other) : this()
        {
            commandContents_ = other.commandContents_ != null ? other.commandContents_.Clone() : null;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public PlayCommand Clone()
        {
            return new PlayCommand(this);
        }

        public PlayCommandContents CommandContents
        {
            get { return commandContents_; }
            set { commandContents_ = value; }
        }

        public override bool Equals(object other)
        {
            return Equals(other as PlayCommand);
        }

        public bool Equals(PlayCommand other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            if (!Equals(CommandContents, other.CommandContents))
                return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            int hash = 1;
            if (commandContents_ != null)
                hash ^= CommandContents.GetHashCode();
            if (_unknownFields != null)
                hash ^= _unknownFields.GetHashCode();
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
            if (commandContents_ != null)
            {
                output.WriteRawTag(18);
                output.WriteMessage(CommandContents);
            }
            if (_unknownFields != null)
                _unknownFields.WriteTo(ref output);
        }

        public int CalculateSize()
        {
            int size = 0;
            if (commandContents_ != null)
                size += 1 + CodedOutputStream.ComputeMessageSize(CommandContents);
            if (_unknownFields != null)
                size += _unknownFields.CalculateSize();
            return size;
        }

        public void MergeFrom(PlayCommand other)
        {
            if (other == null)
                return;
            if (other.commandContents_ != null)
            {
                if (commandContents_ == null)
                    CommandContents = new PlayCommandContents();
                CommandContents.MergeFrom(other.CommandContents);
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0u)
            {
                if ((tag & 7u) == 4u)
                    return;
                if (tag == 18u)
                {
                    if (commandContents_ == null)
                        CommandContents = new PlayCommandContents();
                    input.ReadMessage(CommandContents);
                }
                else
                {
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                }
            }
        }
    }
}
