/*
 * Builds a diagnostic scan report PDF with Syncfusion, then saves it or opens a saved one. The
 * constructor creates the document, its first page and the fonts. BuildScanReportPdf then draws
 * the shop header, vehicle, optional notes, MIL status and one DTC block per system from top to
 * bottom. Each section starts below the Bounds.Bottom of the PdfLayoutResult that the previous
 * section returned. The page field is the shared drawing target; the helpers draw on it, and it is
 * moved forward when a section runs out of room. DocumentStream and SaveDtcScanReportXamarin close
 * the document after saving, so building must finish before either is called.
 */
using System;
using System.IO;
using System.Runtime;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using Xamarin.Essentials;
using Xamarin.Forms;

using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;

using VehicleDiagnostics;

using JalvoRix.JSCOM;
using JalvoRix.Shared;
using JalvoRix.Shared.Util;
using System.Linq;

namespace JalvoRix.Model
{
    public class PdfScanReport
    {
        /// <summary>
        /// The report being built; DocumentStream and SaveDtcScanReportXamarin close it after
        /// saving.
        /// </summary>
        PdfDocument document;
        /// <summary>
        /// Current drawing page. SystemsDtcHeader, SystemDtcsInformation and FreezeFrameInformation
        /// reassign it when output moves to a later page.
        /// </summary>
        PdfPage page;
        PdfFont dtcFont;
        PdfFont dtcStatusFont;
        PdfFont systemFont;
        PdfFont textFont;
        PdfFont headerFont;
        PdfFont dtcHeaderFont;

        public ILogger SharedLog { get; set; }

        public PdfScanReport()
        {
            document = new PdfDocument();

            // A margin of 20 on every side; the layout math below works inside
            // page.Graphics.ClientSize.
            document.PageSettings.Margins.All = 20;

            page = document.Pages.Add();
            dtcFont = new PdfStandardFont(PdfFontFamily.Helvetica, 10, PdfFontStyle.Bold);
            dtcStatusFont = new PdfStandardFont(PdfFontFamily.Helvetica, 6);
            systemFont = new PdfStandardFont(PdfFontFamily.Helvetica, 10, PdfFontStyle.Bold);
            textFont = new PdfStandardFont(PdfFontFamily.Helvetica, 10);
            dtcHeaderFont = new PdfStandardFont(PdfFontFamily.Helvetica, 8);
            headerFont = new PdfStandardFont(PdfFontFamily.Helvetica, 12, PdfFontStyle.Bold);

            // Resolved once here; BuildScanReportPdf logs through ?. so a null logger only skips
            // logging.
            SharedLog = DependencyService.Get<DefaultLogger>(DependencyFetchTarget.GlobalInstance);
        }

        public static string FormatScanReportName(JsonScanReportData scanData)
        {
            // Every ':' and '/' becomes '_', because '/' would act as a path separator in the file
            // name. For example, a time part "10:30:00" becomes "10_30_00".
            string eventTime = Regex.Replace(scanData.eventTime, @"[:\/]", "_");
            return scanData.vehicleDescription + " " + scanData.title + " " + eventTime + ".pdf";
        }

        /// <summary>
        /// Rewrites only input of the form "A/B/C T" (exactly one space and three slash parts) into
        /// "C-B-A T". Any other shape, including extra spaces, is returned unchanged.
        /// </summary>
        public static string FormatScanReportEventTime(string scanReportEventTime)
        {
            if (scanReportEventTime.Contains(@"/"))
            {
                string[] eventDateTime = scanReportEventTime.Split(' ');
                if (eventDateTime.Length == 2)
                {
                    string[] eventDate = eventDateTime[0].Split('/');
                    if (eventDate.Length == 3)
                    {
                      scanReportEventTime = eventDate[2] + "-" + eventDate[1] + "-" + eventDate[0] + " " + eventDateTime[1];
                    }
                }
            }
            return scanReportEventTime;
        }
        
        /// <summary>
        /// Inverse of FormatScanReportEventTime: "C-B-A T" becomes "A/B/C T" under the same shape
        /// checks, and anything else is returned as is.
        /// </summary>
        public static string NormalizeScanReportEventTime(string scanReportEventTime)
        {
            if (scanReportEventTime.Contains(@"-"))
            {
                string[] eventDateTime = scanReportEventTime.Split(' ');
                if (eventDateTime.Length == 2)
                {
                    string[] eventDate = eventDateTime[0].Split('-');
                    if (eventDate.Length == 3)
                    {
                      scanReportEventTime = eventDate[2] + "/" + eventDate[1] + "/" + eventDate[0] + " " + eventDateTime[1];
                    }
                }
            }
            return scanReportEventTime;
        }

        public void BuildScanReportPdf(JsonUserProfile userProfile, JsonScanReportData scanReportData)
        {
           List<VehicleDiagnostics.JsonSystemTroubleCodes> scanSystems = scanReportData.systems;
           // Labels are drawn to the left of this x and their values start at it, giving a
           // two-column layout.
           float xPosition = 95f;
            // ParseExact throws FormatException unless eventTime is exactly "yyyy-MM-dd HH:mm:ss",
            // so slash-form times must go through FormatScanReportEventTime first. The output uses
            // a 12-hour clock, e.g. 14:05:09 becomes 02:05:09 PM.
            string niceEventTime = DateTime.ParseExact(scanReportData.eventTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd hh:mm:ss tt");
            PdfLayoutResult layoutResult = ShopInformation(userProfile, scanReportData.title, niceEventTime, xPosition);
            string vehicleString = "Vehicle   ";
            SizeF vehicleStringSizeF = systemFont.MeasureString(vehicleString);
            // The label's right edge sits 5 units left of xPosition; the trailing spaces in the
            // label widen the gap further. The value below is drawn at the same y.
            DrawTextLine(vehicleString, systemFont, PdfBrushes.Black, new PointF(xPosition - (vehicleStringSizeF.Width + 5), layoutResult.Bounds.Bottom + 25));
            layoutResult = VehicleInformation(scanReportData.vin, scanReportData.vehicleDescription, xPosition, layoutResult.Bounds.Bottom + 25);
            
            // An empty notes string skips both the label and the section.
            if(!scanReportData.notes.Equals(string.Empty)) {
              string notesString = "Notes  ";
              SizeF notesStringSizeF = systemFont.MeasureString(notesString);
              DrawTextLine(notesString, systemFont, PdfBrushes.Black, new PointF(xPosition - (notesStringSizeF.Width + 5), layoutResult.Bounds.Bottom + 15));
              layoutResult = TextInformation(scanReportData.notes, xPosition, layoutResult.Bounds.Bottom + 15);
            }

            string milStatusString = "Mil Status  ";
            SizeF milStatusStringSizeF = systemFont.MeasureString(milStatusString);
            DrawTextLine(milStatusString, systemFont, PdfBrushes.Black, new PointF(xPosition - (milStatusStringSizeF.Width + 5), layoutResult.Bounds.Bottom + 15));
            // The value block starts at +15.5, half a unit below its label at +15.
            layoutResult = MilInformation(scanReportData.milValues, xPosition, layoutResult.Bounds.Bottom + 15.5f);
            string vehicleSystemsString = "Vehicle Systems &  ";
            string codesFoundString = "Codes Found  ";            
            SizeF vehicleSystemsStringSizeF = systemFont.MeasureString(vehicleSystemsString);
            SizeF codesFoundStringSizeF = systemFont.MeasureString(codesFoundString);
            // This two-line label sits at +15 and +24. layoutResult is not updated here, so the
            // first system header starts level with the label's first line.
            DrawTextLine(vehicleSystemsString, systemFont, PdfBrushes.Black, new PointF(xPosition - (vehicleSystemsStringSizeF.Width + 5), layoutResult.Bounds.Bottom + 15));
            DrawTextLine(codesFoundString, systemFont, PdfBrushes.Black, new PointF(xPosition - (codesFoundStringSizeF.Width + 5), layoutResult.Bounds.Bottom + 24));
            
            for (int i = 0; i < scanSystems.Count; i++)
            {
                VehicleDiagnostics.JsonSystemTroubleCodes system = scanSystems[i];
                // SystemsDtcHeader may open a new page, which moves page for everything drawn
                // after it.
                layoutResult = SystemsDtcHeader(system.systemName, xPosition, layoutResult.Bounds.Bottom + 15);

                if (system.troubleCodes.Count > 0)
                {                        
                    layoutResult = SystemDtcsInformation(system.troubleCodes, xPosition, layoutResult.Bounds.Bottom + 2, scanReportData.showFF);
                    SharedLog?.Log(string.Format("Finished writing DTCs for {0}", system.systemName));
                }
                else
                {
                    // A system with no codes gets one line under its header: its status, or "Not
                    // Available" when status is null.
                    var status = system.status != null ? system.status : "Not Available";
                    layoutResult = DrawTextLine(status, textFont, PdfBrushes.Black, new PointF(xPosition + 2, layoutResult.Bounds.Bottom + 5));
                }
            }
        }

        /// <summary>
        /// A missing profile or missing site details turns every field into an empty string, so the
        /// lines are still drawn, just blank. The title and date go on the right; the shop's
        /// details go in a left column starting at xPosition. The returned result is the email
        /// line, so the right-aligned date does not affect where the next section starts.
        /// </summary>
        public PdfLayoutResult ShopInformation(JsonUserProfile userInfo, string title, string date, float xPosition, float yPosition = 0)
        {
            string shopName = userInfo?.userSiteDetails?.siteName ?? string.Empty;
            string addressLine1 = userInfo?.userSiteDetails?.addressLine1 ?? string.Empty;
            string addressLine2 = userInfo?.userSiteDetails?.addressLine2 ?? string.Empty;
            string city = userInfo?.userSiteDetails?.city ?? string.Empty;
            string state = userInfo?.userSiteDetails?.stateCd ?? string.Empty;
            string zipCode = userInfo?.userSiteDetails?.zipCode ?? string.Empty;
            string phoneNumber = userInfo?.userSiteDetails?.phoneNumber ?? string.Empty;
            string email = userInfo?.userSiteDetails?.emailAddress ?? string.Empty;

            DrawTextLine(shopName, headerFont, PdfBrushes.Black, new PointF(xPosition, yPosition));
            PdfLayoutResult layoutResult = DrawRightAlignedInformation(title, headerFont, yPosition);
            DrawRightAlignedInformation(date, textFont, layoutResult.Bounds.Bottom + 2);
            // The shop name's result is not kept, so the address is placed below the right-aligned
            // title instead; both use headerFont at the same y.
            layoutResult = DrawTextLine(addressLine1, textFont, PdfBrushes.Black, new PointF(xPosition, layoutResult.Bounds.Bottom + 2));
            if (!addressLine2.Equals(string.Empty))
            {
                layoutResult = DrawTextLine(addressLine2, textFont, PdfBrushes.Black, new PointF(xPosition, layoutResult.Bounds.Bottom + 2));
            }
            layoutResult = DrawTextLine(city + " " + state + " " + zipCode, textFont, PdfBrushes.Black, new PointF(xPosition, layoutResult.Bounds.Bottom + 2));
            // The phone line is left out entirely when the number is empty, rather than printing
            // "Ph: " alone.
            if (phoneNumber.Length > 0)
            {
                layoutResult = DrawTextLine("Ph: " + phoneNumber, textFont, PdfBrushes.Black, new PointF(xPosition, layoutResult.Bounds.Bottom + 2));
            }
            layoutResult = DrawTextLine(email, textFont, PdfBrushes.Black, new PointF(xPosition, layoutResult.Bounds.Bottom + 2));

            return layoutResult;
        }

        // X: The X- Coordinate of the start point
        // Y: The Y- Coordinate of the start point
        public PdfLayoutResult DrawTextLine(string text, PdfFont font, PdfBrush pdfBrush, PointF location)
        {
            // With FitPage and Paginate, text that reaches the page bottom can continue onto a
            // following page. The returned result's Page and Bounds tell where it ended; this
            // method does not move the page field.
            PdfLayoutFormat TextLayout = new PdfLayoutFormat();
            TextLayout.Break = PdfLayoutBreakType.FitPage;
            TextLayout.Layout = PdfLayoutType.Paginate;
            PdfTextElement textElement = new PdfTextElement(text)
            {
                Brush = pdfBrush,
                Font = font,

            };

            PdfStringFormat sf = new PdfStringFormat();
            textElement.StringFormat = sf;            
            return textElement.Draw(page, location, TextLayout);
        }
        
        /// <summary>
        /// Same as DrawTextLine, but the text is laid out inside the rectangle, so it wraps at the
        /// rectangle's width.
        /// </summary>
        public PdfLayoutResult DrawTextRectangle(string text, PdfFont font, PdfBrush pdfBrush, RectangleF location)
        {
            PdfLayoutFormat textLayout = new PdfLayoutFormat();
            textLayout.Break = PdfLayoutBreakType.FitPage;
            textLayout.Layout = PdfLayoutType.Paginate;

            PdfTextElement textElement = new PdfTextElement(text)
            {
                Brush = pdfBrush,
                Font = font
            };
            
            PdfStringFormat sf = new PdfStringFormat();
            textElement.StringFormat = sf;

            return textElement.Draw(page, location, textLayout);
        }
                
        // yPosition: This can used to differentiate sections within document based on yaxis.
        public PdfLayoutResult DrawRightAlignedInformation(string text, PdfFont font, float yPosition, float xOffset = 0)
        {
            PdfLayoutFormat textLayout = new PdfLayoutFormat();
            textLayout.Layout = PdfLayoutType.Paginate;

            PdfTextElement textElement = new PdfTextElement(text)
            {
                Brush = PdfBrushes.Black,
                Font = font,
            };

            PdfStringFormat sf = new PdfStringFormat();
            sf.Alignment = PdfTextAlignment.Right;
            textElement.StringFormat = sf;
            PointF point = new PointF(page.Graphics.ClientSize.Width - xOffset, yPosition);            
            return textElement.Draw(page, point, textLayout);
        }

        public PdfLayoutResult VehicleInformation(string vehicleVin, string vehicleDescrption, float xPosition, float yPosition)
        { 
            PdfLayoutResult layoutResult = DrawTextLine(vehicleDescrption, systemFont, PdfBrushes.Black, new PointF(xPosition, yPosition));
            layoutResult = DrawTextLine("VIN: " + vehicleVin, textFont, PdfBrushes.Black, new PointF(xPosition, layoutResult.Bounds.Bottom + 2));

            return layoutResult;
        }

        public PdfLayoutResult TextInformation(string textInformation, float xPosition, float yPosition)
        {
            return DrawTextLine(textInformation, textFont, PdfBrushes.Black, new PointF(xPosition, yPosition));
        }

        /// <summary>
        /// Draws the overall status, then one line per entry in the form name, four spaces, value,
        /// unit. For example, name "RPM", value "800" and a null unit give "RPM:    800 ".
        /// </summary>
        public PdfLayoutResult MilInformation(JsonMilInformation milInfo, float xPosition, float yPosition)
        {
            PdfLayoutResult layoutResult = DrawTextLine("Mil Status: " + milInfo.milStatus, textFont, PdfBrushes.Black, new PointF(xPosition, yPosition));
            foreach (JsonNVUInformation nvu in milInfo.milInformation)
            {
                // The null-to-empty replacement is written back into the caller's entry, not only
                // into the printed text.
                nvu.unit = nvu.unit != null ? nvu.unit : string.Empty;
                string text = nvu.name + ":    " + nvu.value + " " + nvu.unit;
                layoutResult = DrawTextLine(text, textFont, PdfBrushes.Black, new PointF(xPosition, layoutResult.Bounds.Bottom + 2));
            }
            return layoutResult;
        }
        
        public PdfLayoutResult FreezeFrameInformation(JsonFreezeFrameRecord freezeFrame, float xPosition, float ffTitleWidth, float yPosition)
        { 
            // A null or empty title is replaced with "Freeze Frame" and written back into the
            // record.
            freezeFrame.title = freezeFrame.title != null && freezeFrame.title != string.Empty ? freezeFrame.title : "Freeze Frame";
            // The title box is ffTitleWidth wide and 30 high. Each parameter row then puts the
            // name at xPosition and the value ffTitleWidth + 5 to its right, on the same y.
            RectangleF titleBounds = new RectangleF(xPosition, yPosition, ffTitleWidth, 30);
            PdfLayoutResult layoutResult = DrawTextRectangle(freezeFrame.title, headerFont, PdfBrushes.Black, titleBounds);
            foreach (JsonFreezeFrameParam parameter in freezeFrame.parameterList)
            {
                // Each row starts 2 below the previous result, which is the value's result when
                // one was drawn, otherwise the name's.
                yPosition = layoutResult.Bounds.Bottom + 2;
                layoutResult = DrawTextLine(parameter.name, textFont, PdfBrushes.Black, new PointF(xPosition, yPosition));
                // An empty value draws nothing, leaving only the name on that row.
                if (parameter.value.Length > 0)
                {
                    layoutResult = DrawTextLine(parameter.value, textFont, PdfBrushes.Black, new PointF(xPosition + ffTitleWidth + 5, yPosition));
                }

                // Moves page to the newest page, so later rows land where pagination may have
                // continued the text.
                page = document.Pages[document.PageCount - 1];
            }
            
            return layoutResult;
        }

        // yPosition: This can used to differentiate sections within document based on yaxis.
        public PdfLayoutResult SystemsDtcHeader(string systemName, float xPosition, float yPosition)
        {
            // If the header (20) plus a 25 margin does not fit on the page, start a new page.
            if (yPosition + 20 + 25 > page.Graphics.ClientSize.Height)
            {
                // The header restarts 5 units from the top of the fresh page.
                page = document.Pages.Add();
                yPosition = 5;
            }

            // A light gray bar 20 high; the system name is inset 6 right and 5 down inside it.
            page.Graphics.DrawRectangle(PdfBrushes.LightGray, new RectangleF(xPosition, yPosition, page.Graphics.ClientSize.Width, 20));
            return DrawTextLine(systemName, systemFont, PdfBrushes.Black, new PointF(xPosition + 6, yPosition + 5));
        }

        public PdfLayoutResult SystemDtcsInformation(List<VehicleDiagnostics.JsonTroubleCodeRecord> troubleCodes, float xPositionOffset, float yPosition, bool showFF = false)
        { 
            // Splits the area right of the offset into a code column (one fifth) and a description
            // column. For example, with a client width of 555 and offset 95: width = 92,
            // descriptionWidth = 555 - 95 - 127 = 333, and xDescPosition = 192.
            float width = (page.Graphics.ClientSize.Width - xPositionOffset) / 5;
            float descriptionWidth = page.Graphics.ClientSize.Width - xPositionOffset - (width + 35);           
            float xDescPosition = width + xPositionOffset + 5;
            // Replaced inside the loop before it is read.
            float pageheight = yPosition - page.Graphics.ClientSize.Height; 

            // The column headers use the small gray font; the "Description" header's result sets
            // where the first row starts.
            PdfLayoutResult layoutResult =  DrawTextLine("DTC Found", dtcHeaderFont, PdfBrushes.LightGray, new PointF(xPositionOffset + 2, yPosition + 5));      // 'DTC Found' header line
            layoutResult = DrawTextLine("Description", dtcHeaderFont, PdfBrushes.LightGray, new PointF(xDescPosition, yPosition + 5));         // 'Description' header line

            foreach (JsonTroubleCodeRecord dtc in troubleCodes)
            {
                // Adjust text frame when near end of the page.
                pageheight = page.Graphics.ClientSize.Height - layoutResult.Bounds.Bottom;
                // With more than 35 units left below the previous output, the row starts 4 below
                // it; otherwise it moves to a new page at y = 5, with the whole remaining height
                // available.
                if (pageheight > 35)
                {                    
                    yPosition = layoutResult.Bounds.Bottom + 4;
                }
                else
                {
                    page = document.Pages.Add();
                    yPosition = 5;
                    pageheight = page.Graphics.ClientSize.Height - yPosition;
                }

                SizeF size = systemFont.MeasureString(dtc.troubleCode.code);
                // The code is upper-cased into a box one column wide and 45 high.
                PdfLayoutResult codeLayout = DrawTextRectangle(dtc.troubleCode.code.ToUpper(), headerFont, PdfBrushes.Black, new RectangleF(xPositionOffset + 2, yPosition, width, 45));

                // The description box's height is the room left on the page, computed above.
                PdfLayoutResult layoutResultDescription = DrawTextRectangle(dtc.troubleCode.description, headerFont, PdfBrushes.Black, new RectangleF(xDescPosition, yPosition, descriptionWidth, pageheight));

                // The status goes under the code box in the 6-point font, 1 unit below the code's
                // drawn height.
                layoutResult = DrawTextRectangle(dtc.troubleCode.status, dtcStatusFont, PdfBrushes.Black, new RectangleF(xPositionOffset + 2, yPosition + codeLayout.Bounds.Height + 1, width, 100));

                // The next row follows the taller column. For example, a code height of 14 plus a
                // status height of 8 gives 22; a description 30 high exceeds that, so the
                // description's result is kept.
                if (layoutResultDescription.Bounds.Height > (layoutResult.Bounds.Height + codeLayout.Bounds.Height))
                {
                    layoutResult = layoutResultDescription;
                }
                // Keeps page on the page where the chosen column actually ended.
                page = layoutResult.Page;

                if (showFF)
                {
                    foreach (JsonFreezeFrameRecord freezeFrame in dtc.freezeFrames)
                    {
                        // Freeze frames go in the description column under the row; their value
                        // column sits ffTitleWidth + 5 from the left edge of the description
                        // column.
                        layoutResult = FreezeFrameInformation(freezeFrame, xDescPosition, descriptionWidth - 65, layoutResult.Bounds.Bottom + 3); // margin 3px
                    }
                }
            }

            return layoutResult;
        }

        /// <summary>
        /// Save the pdf file to the DtcScanReports folder within
        /// the cache directory.
        /// </summary>
        /// <param name="title">File name of the report.</param>
        public void SaveDtcScanReportXamarin(string title)
        {
            // The DtcScanReports folder must already exist, or creating the FileStream throws.
            string filePath = Path.Combine(FileSystem.CacheDirectory + "/DtcScanReports", title);
            
            // If a file with this name already exists, nothing is written and the document is left
            // open.
            if (!File.Exists(filePath)) {
              using (FileStream fileStream = new FileStream(filePath, FileMode.CreateNew))
              {
                  document.Save(fileStream);
                  document.Close(true);
              }
            }
        }

        public async Task SaveDtcScanReport(string title)
        {
            // DocumentStream saves and closes the document; the stream is then handed to the
            // platform's IResources service with the PDF MIME type.
            MemoryStream stream = DocumentStream();
            string cachePath = FileSystem.CacheDirectory;
            string documentPath = FileSystem.AppDataDirectory;
            await DependencyService.Get<IResources>(DependencyFetchTarget.GlobalInstance).SaveAsync(title, "application/pdf", stream);
        }
        
        /// <summary>
        /// Open PDF scan report from the filesystem based
        /// on the report file name.
        /// </summary>
        /// <param name="title">File name of the report.</param>
        public async Task<string> OpenSavedDtcScanReport(string title)
        {
            string filePath = await DependencyService.Get<IResources>(DependencyFetchTarget.GlobalInstance).OpenAsync(title, "application/pdf");
            // A null path from OpenAsync comes back as an empty string, so callers test for empty
            // rather than null.
            return filePath ?? string.Empty;
        }

        /// <summary>
        /// Returns the memory stream from the PDF document
        /// </summary>
        public MemoryStream DocumentStream()
        {
            MemoryStream stream = new MemoryStream();
            document.Save(stream);
            // Close(true) also releases the document's resources, so each instance can be built
            // and saved only once.
            document.Close(true);
            return stream;
        }
    }
}
