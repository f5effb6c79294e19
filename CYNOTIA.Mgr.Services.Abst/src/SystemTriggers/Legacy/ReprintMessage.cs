/*
 * Describes a document to print: its name, DocumentType, queue and printer, the reference number
 * it belongs to, creation and print times, and custom fields.
 */
using System;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class ReprintMessage
    {
        public int Id { get; set; }
        /// <summary>
        /// Printed is a flag separate from PrintedDateTime, which is nullable and may stay null
        /// while Printed is false.
        /// </summary>
        public bool Printed { get; set; }
        public string DocumentName { get; set; }
        public string PrintQueue { get; set; }
        public DocumentType DocumentType { get; set; }
        public string ReferenceNumber { get; set; }
        public string Printer { get; set; }
        public string eCommerceStore { get; set; }
        public DateTime CreateDateTime { get; set; }
        public DateTime? PrintedDateTime { get; set; }
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
    }
}
