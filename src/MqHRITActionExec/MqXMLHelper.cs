/*
 * Turns an XML string holding a persisted ADO recordset into an open Recordset by writing the text
 * into an in-memory ADO Stream and opening the recordset from that stream.
 */
using System;
using MqUtilsNET;
using ADODB;

namespace MqHRITActionExec
{
    public class MqXMLHelper
    {
        public Recordset XMLStringToRecordset(string XMLRecordset)
        {
            try
            {
                Stream xmlstream = new Stream();
                Recordset outputRecordset = new Recordset();

                xmlstream.Open();
                xmlstream.WriteText(XMLRecordset, StreamWriteEnum.adWriteChar);
                // The rewind lets Open read the text from its start; the stream is then closed,
                // but the returned recordset stays open for the caller to close.
                xmlstream.Position = 0;
                outputRecordset.Open(xmlstream, Type.Missing, CursorTypeEnum.adOpenUnspecified, LockTypeEnum.adLockUnspecified, 0);
                xmlstream.Close();
                return outputRecordset;
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }
    }
}
