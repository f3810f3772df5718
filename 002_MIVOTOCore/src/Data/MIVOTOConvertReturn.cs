using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MIVOTO.Core.Extensions;

namespace MIVOTO.Core.Data
{
   /// <summary>
   /// Class for MIVOTO conversion returns.  Stores and returns values of conversion operations.
   /// </summary>
   public class MIVOTOConvertReturn
   {
      /// <summary>
      /// String value of the value when attempting to convert to a string.
      /// </summary>
      public string ValueAsString { get; }
      /// <summary>
      /// Double value of the value when attempting to convert to a Double.
      /// </summary>
      public double ValueAsNumber { get; }

      /// <summary>
      /// CTOR
      /// </summary>
      /// <param name="stringVal">String representation of converted value</param>
      /// <param name="doubleVal">Double representation of converted value</param>
      public MIVOTOConvertReturn(string stringVal, double doubleVal)
      {
         // Trailing NUL padding from fixed-length fields is removed. A null stringVal would throw
         // here.
         ValueAsString = stringVal.TrimEnd((Char)0x00);
         ValueAsNumber = doubleVal;
      }
   }

   /// <summary>
   /// Convert Return Dictionary contains references to MivotoConvertReturn objects to contain converted values from run time codes.
   /// </summary>
   public class MIVOTOConvertReturnDictionary : Dictionary<string, MIVOTOConvertReturn>
   {
      /// <summary>
      /// Get MIVOTOConvertReturn based on string name lookup.
      /// </summary>
      /// <param name="s"></param>
      /// <returns></returns>
      public MIVOTOConvertReturn this[string s]
      {
         get
         {
            var nameComparer = new VariableNameComparer();
            return this.FirstOrDefault(kv => nameComparer.Equals(s, kv.Key)).Value;
         }
      }

      /// <summary>
      /// Add dictionary to existing MIVOTOConvert dictionary.
      /// </summary>
      /// <param name="dic"></param>
      /// <returns></returns>
      public MIVOTOConvertReturnDictionary AddRange(MIVOTOConvertReturnDictionary dic)
      {
         foreach (var val in dic)
         {
            // Uses Add, so a key already present throws ArgumentException partway through the
            // copy.
            this.Add(val.Key, val.Value);
         }
         return this;
      }

      public override string ToString()
      {
         StringBuilder newStr = new StringBuilder();
         foreach (var s in this)
         {
            newStr.AppendLine(s.Key + "=" + s.Value.ValueAsString);
         }
         return newStr.ToString();
      }
   }

   /// <summary>
   /// Convert change objects are used to store user defined run time changes for conversion.
   /// </summary>
   public class MIVOTOConvertDataChange
   {
      public MIVOTOConvertDataChange(string variableName, string changeValue)
      {
         VariableName = variableName;
         ChangeValueAsString = changeValue;
      }
      public string VariableName { get; set; } = string.Empty;
      public string ChangeValueAsString { get; set; }
   }


   /// <summary>
   /// Builds the raw request bytes for one boot-loader command.
   /// </summary>
   public class ELinkBootLoaderMessage
   {
      private ELinkBootLoaderCmd _command = ELinkBootLoaderCmd.StatusRequest;
      private ELinkBootLoaderStatus _status;
      private bool _msgOk;
      private uint _address;
      private byte[] _data = new byte[] { };
      private uint _dataOut;
      private byte _checksum;


      public bool MsgOk
      {
         get { return _msgOk; }
         set { _msgOk = value; }
      }

      public byte[] Data
      {
         get { return _data; }
         set { _data = value; }
      }

      public ELinkBootLoaderCmd Command
      {
         get { return _command; }
         set { _command = value; }
      }

      public ELinkBootLoaderStatus Status
      {
         get { return _status; }
         set { _status = value; }
      }

      public uint Address
      {
         get { return _address; }
         set { _address = value; }
      }

      public uint DataOut
      {
         get { return _dataOut; }
         set { _dataOut = value; }
      }

      public byte Checksum
      {
         get { return _checksum; }
         set { _checksum = value; }
      }

      /// <summary>
      /// Address and length are written most significant byte first, whatever the host order. A
      /// command not listed here returns null.
      /// </summary>
      public byte[] ToByteArray()
      {
         byte[] tData = null;
         switch (Command)
         {
            case ELinkBootLoaderCmd.Program:
               // Program layout is a 1-byte command, a 4-byte address and a 4-byte data length,
               // followed by the data.
               tData = new byte[9 + Data.Length];
               tData[0] = (byte)Command;
               tData[1] = (byte)((Address & 0xFF000000) >> 24);
               tData[2] = (byte)((Address & 0xFF0000) >> 16);
               tData[3] = (byte)((Address & 0xFF00) >> 8);
               tData[4] = (byte)((Address & 0xFF));
               tData[5] = (byte)((Data.Length & 0xFF000000) >> 24);
               tData[6] = (byte)((Data.Length & 0xFF0000) >> 16);
               tData[7] = (byte)((Data.Length & 0xFF00) >> 8);
               tData[8] = (byte)((Data.Length & 0xFF));
               for (int i = 0; i < Data.Length; i++)
               {
                  tData[i + 9] = Data[i];
               }
               break;
            case ELinkBootLoaderCmd.Read_RAM:
            case ELinkBootLoaderCmd.Read_Flash:
               tData = new byte[8];
               tData[0] = (byte)Command;
               tData[1] = (byte)((Address & 0xFF000000) >> 24);
               tData[2] = (byte)((Address & 0xFF0000) >> 16);
               tData[3] = (byte)((Address & 0xFF00) >> 8);
               tData[4] = (byte)((Address & 0xFF));
               tData[5] = 0;
               tData[6] = 0;
               tData[7] = 0;
               break;
            case ELinkBootLoaderCmd.StatusRequest:
               // A status request is eight 0xFF bytes and carries no command byte.
               tData = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
               break;
            case ELinkBootLoaderCmd.Reset:
            case ELinkBootLoaderCmd.Checksum:
            case ELinkBootLoaderCmd.Erase:
            case ELinkBootLoaderCmd.HW_Compatibility:
            case ELinkBootLoaderCmd.PCB_Serial_Num:
               tData = new byte[8];
               tData[0] = (byte)Command;
               tData[1] = 0;
               tData[2] = 0;
               tData[3] = 0;
               tData[4] = 0;
               tData[5] = 0;
               tData[6] = 0;
               tData[7] = 0;
               break;
         }
         return tData;
      }

      /// <summary>
      /// Constructor
      /// </summary>
      public ELinkBootLoaderMessage()
      {
      }
   }
}
