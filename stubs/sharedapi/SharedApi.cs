// A stand-in for the shared report service (BradaBex.sharedapi): the real one is a separate remote report renderer,
// reached through a web-service client, which cannot be had here. Each call renders a one-page PDF that names the
// document kind and every parameter it was given, and answers like the service: ResponseCode "1", ResponseDesc
// "Success" and the PDF bytes, or ResponseCode "200" with the error message.
using System;
using System.IO;
using System.Reflection;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace BradaBex.sharedapi
{
    public class ReportResponseInSharedAPI
    {
        public string ResponseCode { get; set; }
        public string ResponseDesc { get; set; }
        public byte[] byteArray { get; set; }
    }

    public class SalesReceiptParametersInSharedAPI
    {
        public string Company { get; set; }
        public string Branch { get; set; }
        public string DocNo { get; set; }
    }

    public class CompanyBranchDocNoParametersInSharedAPI
    {
        public string Company { get; set; }
        public string Branch { get; set; }
        public string DocNo { get; set; }
    }

    public class BranchFromDateAndToDateParametersInSharedAPI
    {
        public string Company { get; set; }
        public string Branch { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
    }

    public class SalesInvoicePreviewParametersInSharedAPI
    {
        public string Company { get; set; }
        public string Branch { get; set; }
        public string InvoiceDate { get; set; }
        public string CustomerNo { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerTelNo { get; set; }
        public string CustomerAddress { get; set; }
        public string County { get; set; }
        public string Condition1 { get; set; }
        public string Condition2 { get; set; }
        public string Condition3 { get; set; }
        public string InvoiceFooter { get; set; }
        public string InvoiceDueDate { get; set; }
        public decimal SpotDiscount { get; set; }
        public string UserID { get; set; }
        public string ReportsThemeColor { get; set; }
    }

    public class Service
    {
        public ReportResponseInSharedAPI PrintSalesReceipt(SalesReceiptParametersInSharedAPI p) => Render("Sales Receipt", p);
        public ReportResponseInSharedAPI PrintSalesInvoice(SalesReceiptParametersInSharedAPI p) => Render("Sales Invoice", p);
        public ReportResponseInSharedAPI PrintDeliveryNote(SalesReceiptParametersInSharedAPI p) => Render("Delivery Note", p);
        public ReportResponseInSharedAPI PrintSalesInvoicePreview(SalesInvoicePreviewParametersInSharedAPI p) => Render("Sales Invoice Preview", p);
        public ReportResponseInSharedAPI PrintSalesInvoiceCycles(SalesReceiptParametersInSharedAPI p) => Render("Sales Invoice (Cycles)", p);
        public ReportResponseInSharedAPI PrintSalesAgreementCycles(SalesReceiptParametersInSharedAPI p) => Render("Sales Agreement (Cycles)", p);
        public ReportResponseInSharedAPI PrintStockBalanceRetailWithOpeningAndClosing(BranchFromDateAndToDateParametersInSharedAPI p) => Render("Stock Balance with Opening and Closing", p);
        public ReportResponseInSharedAPI PrintStockTransferNote(CompanyBranchDocNoParametersInSharedAPI p) => Render("Stock Transfer Note", p);
        public ReportResponseInSharedAPI PrintPettyCash(BranchFromDateAndToDateParametersInSharedAPI p) => Render("Petty Cash", p);

        private static ReportResponseInSharedAPI Render(string kind, object parameters)
        {
            ReportResponseInSharedAPI response = new ReportResponseInSharedAPI();
            try
            {
                using (MemoryStream mem = new MemoryStream())
                {
                    Document document = new Document(PageSize.A4);
                    PdfWriter.GetInstance(document, mem);
                    document.Open();
                    document.Add(new Paragraph(kind, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16)));
                    foreach (PropertyInfo property in parameters.GetType().GetProperties())
                        document.Add(new Paragraph(property.Name + ": " + Convert.ToString(property.GetValue(parameters, null))));
                    document.Close();
                    response.byteArray = mem.ToArray();
                }
                response.ResponseCode = "1";
                response.ResponseDesc = "Success";
            }
            catch (Exception ex)
            {
                response.ResponseCode = "200";
                response.ResponseDesc = ex.Message;
            }
            return response;
        }
    }
}
