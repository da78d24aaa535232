/*
 * Lays out and prints a multi-page configuration report for one unit. The constructor takes
 * prepared sections of attribute/value pairs, the unit's settings and an optional GPS logger, and
 * derives the document name and the "Printed By" name from the settings. Both print entry points
 * hook document_PrintPage to a new PrintDocument. On the first page event, buildPages lays out
 * every page at once with TextPage.AddLine and TextLine.layout; later events print one stored page
 * each. The static GeneratePrintSections builds the section list from the unit window's tabs
 * through ConfigTranslator, with one GeneratePrintSection call per tab or Network sub-tab.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;
using Comms;
using KAV;
using Solrenor.Controls;

namespace Solrenor.Config
{
    /// <summary>
    /// Holds the report data and the page state that persists across the PrintPage events of one
    /// print run.
    /// </summary>
    class PrintConfig
    {
        /// <summary>
        /// Shown in the print queue and repeated in every page footer, formatted as model, unit
        /// name and, when known, "SN:" with the serial number.
        /// </summary>
        private string documentName;
        private string documentCreator;
        /// <summary>
        /// Null until the first PrintPage event of a run builds the pages, and reset to null after
        /// the last page so the next run lays them out again.
        /// </summary>
        private List<TextPage> textPages;
        /// <summary>
        /// Walks textPages; Current is the page the running PrintPage event draws, and printLine
        /// also reads its column position.
        /// </summary>
        private IEnumerator<TextPage> currentPage;
        private string model;
        private string serialNumber;
        private string unitName;
        private PrintSections sections;
        private KavSet config;
        private GPSDataLogger gpsDataLogger;

        /// <summary>
        /// The serial number comes from system.clock_serial_number when present, otherwise from
        /// system.serial_number, which is the same choice GeneratePrintSections makes.
        /// </summary>
        public PrintConfig(PrintSections sections, KavSet config, GPSDataLogger logger)
        {
            this.sections = sections;
            this.config = config;
            gpsDataLogger = logger;
            KavElement value;
            if (config.TryGetValue("system.unitname", out value))
            {
                unitName = value.String;
            }
            if (config.TryGetValue("system.clock_serial_number", out value))
            {
                serialNumber = value.String;
            }
            else if (config.TryGetValue("system.serial_number", out value))
            {
                serialNumber = value.String;
            }
            if (config.TryGetValue("system.model", out value))
            {
                model = value.String;
            }
            // Example: model "M", unit "Lab", serial "42" gives "M Lab SN:42". With no serial, or
            // an empty one, the name is "M Lab". Missing model or unit values format as empty
            // text.
            if (serialNumber != null && serialNumber.Length > 0)
            {
                documentName = string.Format("{0} {1} SN:{2}", model, unitName, serialNumber);
            }
            else
            {
                documentName = string.Format("{0} {1}", model, unitName);
            }
            if (documentName == null) documentName = " ";
            if (config.TryGetValue("user.own.name", out value))
            {
                documentCreator = value.String;
            }
            else
            {
                // An empty creator makes buildPages leave the "Printed By" item out of the title
                // row.
                documentCreator = "";
            }
        }

        /// <summary>
        /// Each call wires a fresh PrintDocument, so page state is built by the preview's own page
        /// events rather than kept from an earlier print.
        /// </summary>
        public void PreviewAndPrint(IWin32Window owner)
        {
            PrintDocument document = new PrintDocument();
            document.PrintPage += document_PrintPage;
            document.DocumentName = documentName;
            MyPreviewDialog preview = new MyPreviewDialog();
            preview.Document = document;
            preview.ShowDialog(owner);
        }

        /// <summary>
        /// One piece of text with the rectangle TextLine.layout assigns to it. Align.Value places
        /// the text at the page's value column instead of the left margin.
        /// </summary>
        private class TextItem
        {
            public enum Align { Center, Left, Value, Right };
            public enum VAlign { Center, Top, Bottom };

            public RectangleF bounds = new RectangleF();
            public float underlinePos;
            public float overlinePos;
            public Font font;
            public Align alignment;
            public VAlign valignment;
            public string value;

            /// <summary>
            /// Items start top-aligned. buildPages switches some title items to Bottom so that
            /// items sharing an edge do not overlap.
            /// </summary>
            public TextItem(Align align, Font font, string value)
            {
                this.alignment = align;
                this.font = font;
                this.value = value;
                this.valignment = VAlign.Top;
            }
        }

        /// <summary>
        /// A row of items laid out together. Its height is the tallest item, and the rule positions
        /// are stored for printLine.
        /// </summary>
        private class TextLine : List<TextItem>
        {
            public float underlinePos;
            public float overlinePos;
            public float linkPos;

            public bool Underline { get; set; }
            public bool Overline { get; set; }
            public bool Link { get; set; }
            public bool ExtraSpace { get; set; }

            public TextLine()
            {
                Underline = false;
                ExtraSpace = false;
            }

            /// <summary>
            /// Builds a single left-aligned line.
            /// </summary>
            public TextLine(Font font, string value)
            {
                Add(new TextItem(TextItem.Align.Left, font, value));
            }

            /// <summary>
            /// Builds an attribute/value row: the attribute sits at the left margin and the value
            /// starts at the page's column position.
            /// </summary>
            public TextLine(Font font, string attribute, string value)
            {
                Add(new TextItem(TextItem.Align.Left, font, attribute));
                Add(new TextItem(TextItem.Align.Value, font, value));
            }

            /// <summary>
            /// Sets every item's bounds for a row whose top is vPos and returns the row height.
            /// Passing a width to MeasureString lets long text wrap, so one item can span several
            /// text lines and make the row taller. Calling it again with a new vPos moves the row,
            /// which is how the footer is first measured and then placed.
            /// </summary>
            public float layout(Graphics context, Font defaultFont, float hPos, float vPos, float columnPos, float maxWidth)
            {
                float height = 0.0f;
                float descender = 0.0f;
                float mostOverline = float.MaxValue;
                foreach (TextItem text in this)
                {
                    text.bounds.Y = vPos;
                    // Items created with a null font take the page font here. The assignment is
                    // permanent, so a later layout keeps that font.
                    if (text.font == null)
                    {
                        text.font = defaultFont;
                    }
                    float left = hPos;
                    float right = hPos + maxWidth;
                    float lineHeight = text.font.FontFamily.GetLineSpacing(text.font.Style);
                    float baseline = text.font.FontFamily.GetCellAscent(text.font.Style);
                    // The font height is split in proportion to the family's ascent over its line
                    // spacing, and the remainder is the part below the baseline. Example: font
                    // height 15 with ascent at 80% of line spacing gives 12 above the baseline, so
                    // descenderHeight is 3.
                    float descenderHeight = text.font.GetHeight(context) * (baseline / lineHeight);
                    descenderHeight = text.font.GetHeight(context) - descenderHeight;
                    SizeF size;
                    switch (text.alignment)
                    {
                        // Value text is wrapped to the width left after the column offset, so it
                        // never runs past the right margin.
                        case TextItem.Align.Value:
                            text.bounds.X = hPos + columnPos;
                            size = context.MeasureString(text.value, text.font, (int)(maxWidth - columnPos));
                            break;

                        case TextItem.Align.Left:
                            text.bounds.X = left;
                            size = context.MeasureString(text.value, text.font, (int)maxWidth);
                            left += size.Width;
                            break;

                        case TextItem.Align.Right:
                            size = context.MeasureString(text.value, text.font, (int)(maxWidth));
                            // right is reset for each item, so every Right item lines up with the
                            // right margin rather than stacking leftward.
                            right = text.bounds.X = right - size.Width;
                            break;

                        default:
                            size = context.MeasureString(text.value, text.font, (int)(maxWidth));
                            text.bounds.X = hPos + (maxWidth / 2 - size.Width / 2);
                            break;
                    }
                    text.bounds.Size = size;
                    float extraOffset = 0;
                    // ExtraSpace pushes the items down by the descender height and counts that
                    // shift in the row height, which leaves a gap above section headings.
                    if(ExtraSpace)
                    {
                        extraOffset = descenderHeight;
                        text.bounds.Y += extraOffset;
                    }
                    if(descenderHeight > descender)
                    {
                        descender = descenderHeight;
                    }
                    text.overlinePos = text.bounds.Top;
                    if(text.overlinePos < mostOverline)
                        mostOverline = text.overlinePos;
                    // The underline is rounded up to a whole pixel just below the baseline of this
                    // item.
                    text.underlinePos = (float)Math.Ceiling(text.bounds.Bottom - descenderHeight + 0.5f);
                    if (size.Height + extraOffset > height)
                    {
                        height = size.Height + extraOffset;
                    }
                }
                // Row rules use the largest descender of any item, so they fall under the deepest
                // baseline.
                linkPos = vPos + height - descender;
                underlinePos = (float)Math.Ceiling(vPos + height - descender + 0.5f);
                overlinePos = mostOverline;
                // Second pass: only now is the row height known, so shorter items can be moved
                // down for Bottom, or by half the difference for Center. Example: row height 30
                // and item height 18 moves a Bottom item down 12. Top items stay where they are.
                foreach(TextItem text in this)
                {
                    if(text.bounds.Height < height)
                    {
                        switch(text.valignment)
                        {
                            case TextItem.VAlign.Bottom:
                                text.bounds.Y += (height - text.bounds.Height);
                                break;
                            case TextItem.VAlign.Center:
                                text.bounds.Y += (height / 2) - (text.bounds.Height / 2);
                                break;
                        }
                    }
                }
                return height;
            }
        }

        /// <summary>
        /// A page's lines, stacked from the top of the printable area. linePos is the top of the
        /// next free row. controls is set only on the page that carries the GPS chart and pie.
        /// </summary>
        private class TextPage : List<TextLine>
        {
            Graphics ctx;
            public RectangleF bounds;
            public TextLine footer;
            public float columnPos;
            public float linePos;
            public List<IPrintableControl> controls;
            public Font pageFont;

            public TextPage(Graphics ctx, RectangleF bounds, float columnPos, Font pageFont)
            {
                this.columnPos = columnPos;
                this.bounds = bounds;
                linePos = bounds.Top;
                this.ctx = ctx;
                this.pageFont = pageFont;
            }

            /// <summary>
            /// The line is laid out at linePos before the fit check, so a rejected line already has
            /// bounds for this page. Callers that retry it on a new page depend on AddLine laying
            /// it out again there. A row reaching exactly bounds.Bottom still fits.
            /// </summary>
            public bool AddLine(TextLine line)
            {
                float height = line.layout(ctx, pageFont, bounds.Left, linePos, columnPos, bounds.Width);
                if(linePos + height > bounds.Bottom)
                {
                    return false;
                }
                Add(line);
                linePos += height;
                return true;
            }
        }

        /// <summary>
        /// Builds every page from the current margins and Graphics: a title row, each section with
        /// its heading, optional GPS statistics with a chart, then footers. Section keys must be
        /// non-empty, because their first character is tested for whitespace to mark the indented
        /// members of a group.
        /// </summary>
        private List<TextPage> buildPages(PrintPageEventArgs e)
        {
            RectangleF bounds = e.MarginBounds;
            Font basicFont = new Font("Arial", 9.0f);
            Font titleFont = new Font("Arial", 16.0f);
            Font detailFont = new Font("Arial", 8.0f);

            // Reserves 1.5 body-font heights at the bottom for the footer, which
            // document_PrintPage draws against the real bottom margin.
            bounds.Height -= basicFont.Height * 1.5f;

            // The value column sits right of the widest attribute key in any section, plus the
            // width of "--" as a gap, so values line up on every page.
            float columnPos = 0;
            foreach (var entry in sections)
            {
                foreach (var element in entry.Value)
                {
                    SizeF size = e.Graphics.MeasureString(element.Key, basicFont);
                    if (size.Width > columnPos)
                    {
                        columnPos = size.Width;
                    }
                }
            }

            columnPos += e.Graphics.MeasureString("--", basicFont).Width;

            List<TextPage> pages = new List<TextPage>();
            TextPage page = new TextPage(e.Graphics, bounds, columnPos, basicFont);
            pages.Add(page);

            // title
            TextLine line = new TextLine();
            {
                // Both detail items are right-aligned to the same edge. Vertical alignment keeps
                // them apart inside the taller title row: the creator item sinks to the bottom and
                // the date stays at the top.
                TextItem date;
                if(documentCreator != null && documentCreator.Length > 0)
                {
                    line.Add (date = new TextItem (TextItem.Align.Right, detailFont, string.Format ("Printed By: {0}", documentCreator)));
                    date.valignment = TextItem.VAlign.Bottom;
                }
                line.Add (date = new TextItem(TextItem.Align.Right, detailFont, string.Format("Printed: {0}", DateTime.Now.ToString("f"))));
                date.valignment = TextItem.VAlign.Top;
                line.Add(new TextItem(TextItem.Align.Left, titleFont, "Clock Configuration"));
                page.AddLine(line);

                foreach (var entry in sections)
                {
                    // A null line means the section heading is not yet on the current page, so it
                    // is added before the next item.
                    line = null;
                    String attribute = entry.Key;
                    String lastLinkedAttribute = null;
                    int i = 0;
                    while (i < entry.Value.Count)
                    {
                        KeyValuePair<string, string> item = entry.Value[i];
                        if (line == null)
                        {
                            line = new TextLine();
                            line.Underline = true;
                            line.ExtraSpace = true;
                            line.Add(new TextItem(TextItem.Align.Left, basicFont, attribute));
                            // If even the heading does not fit, a new page is started and the same
                            // item is retried with its heading.
                            if (!page.AddLine(line))
                            {
                                line = null;
                                pages.Add(page = new TextPage(e.Graphics, bounds, columnPos, basicFont));
                                continue;
                            }
                            // When a page break split a group, the first indented item on the new
                            // page is preceded by the group label plus " - Continued".
                            if (lastLinkedAttribute != null && Char.IsWhiteSpace(item.Key[0]))
                            {
                                TextLine continuation = new TextLine();
                                continuation.Add(new TextItem(TextItem.Align.Left, basicFont, lastLinkedAttribute + " - Continued"));
                                page.AddLine(continuation);
                            }
                        }
                        TextLine textLine = new TextLine(basicFont, entry.Value[i].Key, entry.Value[i].Value);
                        if (!page.AddLine(textLine))
                        {
                            // Fewer than three items placed means the heading and those i items
                            // (i+1 lines) are taken back off this page, and the whole section
                            // restarts on the next page. A heading is never left with only one or
                            // two items under it.
                            if (i < 3)
                            {
                                page.RemoveRange(page.Count - (i + 1), (i + 1));
                                lastLinkedAttribute = null;
                                i = 0;
                            }
                            else
                            {
                                // If the item that did not fit is the first member of a group, the
                                // group label just placed is moved to the next page too, by
                                // removing its line and stepping i back.
                                if(lastLinkedAttribute != null)
                                {
                                    KeyValuePair<string, string> trailer = entry.Value[i - 1];
                                    if (trailer.Key == lastLinkedAttribute)
                                    {
                                        page.RemoveAt(page.Count - 1);
                                        i--;
                                    }
                                }
                                // Headings on later pages of a section read "<section> -
                                // Continued".
                                attribute = entry.Key + " - Continued";
                            }
                            line = null;
                            pages.Add(page = new TextPage(e.Graphics, bounds, columnPos, basicFont));
                        }
                        else
                        {
                            // A key without leading whitespace that is followed by an indented key
                            // is a group label. Its value item is dropped after layout so only the
                            // label prints, and the indented keys after it count as its members.
                            if(!Char.IsWhiteSpace(item.Key[0]))
                            {
                                if (i + 1 < entry.Value.Count)
                                {
                                    if (Char.IsWhiteSpace(entry.Value[i + 1].Key[0]))
                                    {
                                        lastLinkedAttribute = item.Key;
                                        textLine[0].alignment = TextItem.Align.Left;
                                        textLine.RemoveAt(textLine.Count - 1);
                                        ++i;
                                        continue;
                                    }
                                }
                                lastLinkedAttribute = null;
                            }
                            ++i;
                        }
                    }
                }
                {
                    // Statistics print only when the logger covers at least two seconds: up to
                    // testEnd for a finished test, or up to lastSample for one still running.
                    TimeSpan length = TimeSpan.FromSeconds(0);
                    if (gpsDataLogger != null)
                    {
                        if (gpsDataLogger.TestCompleted)
                        {
                            length = gpsDataLogger.testEnd - gpsDataLogger.testStarted;
                        }
                        else if (gpsDataLogger.TestInProgress)
                        {
                            length = gpsDataLogger.lastSample - gpsDataLogger.testStarted;
                        }
                    }
                    if (length.TotalSeconds >= 2)
                    {
                        List<KeyValuePair<string, string>> stats = new List<KeyValuePair<string, string>>();
                        stats.Add(new KeyValuePair<string, string>("Test Started", gpsDataLogger.testStarted.ToString()));
                        if (gpsDataLogger.TestCompleted)
                        {
                            stats.Add(new KeyValuePair<string, string>("Test ran for", durationString(length)));
                        }
                        else
                        {
                            stats.Add(new KeyValuePair<string, string>("Test had been running for", durationString(length)));
                        }
                        // A zero-satellite run start of DateTime.MinValue is read as no such run,
                        // which prints as "none".
                        if (gpsDataLogger.maxZeroRunStarted == DateTime.MinValue)
                        {
                            stats.Add(new KeyValuePair<string, string>("Longest period with zero usable satellites", "none"));
                        }
                        else
                        {
                            stats.Add(new KeyValuePair<string, string>("Longest period with zero usable satellites",
                                string.Format("{0}, starting {1}", gpsDataLogger.MaxZeroRunSpanText, gpsDataLogger.maxZeroRunStarted.ToString())));
                        }
                        stats.Add(new KeyValuePair<string, string>("Average signal strength of usable satellites",
                            string.Format("{0:F} ({1})", gpsDataLogger.signalToNoiseAverage, StrengthBar.strengthComment(gpsDataLogger.signalToNoiseAverage))));

                        // The statistics use their own value column from their longest key.
                        // statsHeight adds up the single-line key heights as an estimate of the
                        // text block.
                        float statsColumnPos = 0;
                        float statsHeight = 0;
                        foreach(KeyValuePair<string, string> Item in stats)
                        {
                            SizeF text = e.Graphics.MeasureString(Item.Key, basicFont);
                            if(text.Width > statsColumnPos)
                            {
                                statsColumnPos = text.Width;
                            }
                            statsHeight += text.Height;
                        }
                        statsColumnPos += e.Graphics.MeasureString("--", basicFont).Width;

                        // The chart is a square half the printable width. The satellite pie takes
                        // the remaining width at the right edge, with the same top and a square
                        // size.
                        SkyChart chart = new SkyChart(true);
                        chart.Font = basicFont;
                        chart.Width = (int)Math.Floor(bounds.Width / 2);
                        chart.Height = chart.Width;
                        // Moves to a fresh page when the chart, the statistics estimate and 3.5
                        // body lines do not fit. The 3.5 lines cover the heading with its extra
                        // space, the blank line after it and the blank line below the chart.
                        if (page.linePos + chart.Height + 3.5f * basicFont.GetHeight(e.Graphics) + statsHeight > bounds.Bottom)
                        {
                            page = new TextPage(e.Graphics, bounds, columnPos, basicFont);
                            pages.Add(page);
                        }
                        {
                            TextLine title = new TextLine();
                            title.Underline = true;
                            title.ExtraSpace = true;
                            // The statistics heading uses the key of the last section in the list.
                            title.Add(new TextItem(TextItem.Align.Left, basicFont, sections.Last().Key + " - Statistics"));
                            page.AddLine(title);
                            // Leaves one blank body line between the heading and the chart.
                            page.linePos += basicFont.GetHeight(e.Graphics);
                        }
                        // Controls are positioned in page coordinates. document_PrintPage draws
                        // them before the text and clips them to the margins.
                        page.controls = new List<IPrintableControl>();
                        chart.Top = (int)Math.Ceiling(page.linePos);
                        chart.Left = (int)Math.Ceiling(bounds.Left);
                        chart.ShowSatellites = false;
                        chart.ShowTrails = true;
                        page.controls.Add(chart);
                        PrintableSatellitePie pie = new PrintableSatellitePie();
                        pie.Font = basicFont;
                        pie.Width = (int)Math.Floor(bounds.Width - chart.Width);
                        pie.Left = (int)Math.Floor(bounds.Right - pie.Width);
                        pie.Top = chart.Top;
                        pie.Height = pie.Width;
                        page.controls.Add(pie);
                        pie.setFromDataLogger(gpsDataLogger);
                        chart.SetFromDataLogger(gpsDataLogger);
                        // Text resumes one body line below the chart. The page then switches to
                        // the statistics column, which applies only to rows added to it after this
                        // point.
                        page.linePos = chart.Top + chart.Height + basicFont.GetHeight(e.Graphics);
                        page.columnPos = statsColumnPos;
                        int i = 0;
                        while (i < stats.Count)
                        {
                            KeyValuePair<string, string> item = stats[i];
                            TextLine textLine = new TextLine();
                            if (item.Value == null)
                            {
                                textLine.Add(new TextItem(TextItem.Align.Left, basicFont, item.Key));
                                textLine.Add(new TextItem(TextItem.Align.Right, basicFont, documentName));
                                textLine.Underline = true;
                            }
                            else
                            {
                                textLine.Add(new TextItem(TextItem.Align.Left, basicFont, item.Key));
                                textLine.Add(new TextItem(TextItem.Align.Value, basicFont, item.Value));
                            }
                            // A statistics row that overflows is retried on a new page. That page
                            // uses the section column and has no controls.
                            if (!page.AddLine(textLine))
                            {
                                page = new TextPage(e.Graphics, bounds, columnPos, basicFont);
                                pages.Add(page);
                            }
                            else
                            {
                                ++i;
                            }
                        }

                    }
                }
            }

            {
                // Footers are attached only after every page exists, because each one shows the
                // total. Example: with 3 pages, the second footer reads "Page 2 of 3".
                int i = 0;
                foreach(TextPage one in pages)
                {
                    TextLine footer = new TextLine();
                    footer.Add(new TextItem(TextItem.Align.Left, detailFont, string.Format("Clock Configuration: {0}", documentName)));
                    footer.Add(new TextItem(TextItem.Align.Right, detailFont, string.Format("Page {0} of {1}", ++i, pages.Count())));
                    footer.Overline = true;
                    one.footer = footer;
                }
            }
            return pages;
        }

        /// <summary>
        /// The item has a null font, so TextLine.layout gives it the page's font.
        /// </summary>
        private void GPSStat(TextPage page, string text)
        {
            TextLine item = new TextLine();
            item.Add(new TextItem(TextItem.Align.Left, null, text));
            page.AddLine(item);
        }

        /// <summary>
        /// Example: 1 h 5 min 3 s gives "1 Hour, 05 Minutes, and 03 seconds." Hours are the floored
        /// TotalHours, so 26 hours prints as "26 Hours" rather than as days. Under a minute, only
        /// the seconds part appears.
        /// </summary>
        static private string durationString(TimeSpan duration)
        {
            StringBuilder builder = new StringBuilder();
            if(duration.TotalHours >= 1)
            {
                builder.AppendFormat("{0} Hour{1}, ", (int)Math.Floor(duration.TotalHours), (duration.TotalHours >= 2) ? "s" : "");
            }
            if (duration.TotalMinutes >= 1)
            {
                builder.AppendFormat("{0:D2} Minute{1}, and ", duration.Minutes, (duration.Minutes > 1) ? "s" : "");
            }
            builder.AppendFormat("{0:D2} second{1}.", duration.Seconds, (duration.Seconds > 1) ? "s" : "");
            return builder.ToString();
        }

        /// <summary>
        /// Draws each item into the rectangle layout gave it, so wrapped text wraps the same way it
        /// was measured. It must run during printing, because the dotted leader reads the column of
        /// the page being printed.
        /// </summary>
        private void printLine(TextLine line, Graphics ctx, RectangleF bounds)
        {
            foreach(TextItem text in line)
            {
                ctx.DrawString(text.value, text.font, Brushes.Black, text.bounds);
            }
            if(line.Underline)
            {
                // The underline runs from the left margin across two thirds of the printable
                // width.
                ctx.DrawLine(Pens.Black, bounds.Left, line.underlinePos, bounds.Right - bounds.Width / 3, line.underlinePos);
            }
            if (line.Overline)
            {
                ctx.DrawLine(Pens.Black, bounds.Left, line.overlinePos, bounds.Right, line.overlinePos);
            }
            if (line.Link)
            {
                using (Pen pen = new Pen(Color.Black))
                {
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    PointF left = new PointF(line.First().bounds.Right, line.linkPos);
                    PointF right = new PointF(line.First().bounds.Left + currentPage.Current.columnPos, line.linkPos);
                    ctx.DrawLine(pen, left, right);
                }
            }
        }

        /// <summary>
        /// On the first event of a run, all pages are built with this event's Graphics and margins.
        /// Each event then prints the enumerator's current page and advances it. HasMorePages
        /// reports whether another page follows. After the last page, textPages is cleared, so a
        /// later run (a second preview pass or a real print) starts over with its own margins.
        /// </summary>
        private void document_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            RectangleF bounds = e.MarginBounds;
            if(textPages == null)
            {
                textPages = buildPages(e);
                currentPage = textPages.GetEnumerator();
                // With no pages, the event returns without drawing, and HasMorePages stays false.
                if(!currentPage.MoveNext())
                {
                    return;
                }
            }
            if(currentPage.Current.controls != null)
            {
                foreach (IPrintableControl control in currentPage.Current.controls)
                {
                    // A control that would cross the right or bottom margin is narrowed or
                    // shortened to end there. If nothing is left, it is skipped.
                    RectangleF ctlBounds = new RectangleF(control.Left, control.Top, control.Width, control.Height);
                    if (ctlBounds.Right > e.MarginBounds.Right)
                    {
                        ctlBounds.Width -= (ctlBounds.Right - e.MarginBounds.Right);
                    }
                    if (ctlBounds.Bottom > e.MarginBounds.Bottom)
                    {
                        ctlBounds.Height -= (ctlBounds.Bottom - e.MarginBounds.Bottom);
                    }
                    if (ctlBounds.Width > 0 && ctlBounds.Height > 0)
                        control.Print(e.Graphics, ctlBounds);
                }
            }
            foreach (TextLine line in currentPage.Current)
			{
			    printLine(line, e.Graphics, bounds);
			}
            if (currentPage.Current.footer != null)
            {
                // The footer is laid out twice: first at 0 only to measure its height, then again
                // so its bottom edge sits on the bottom margin, inside the strip buildPages
                // reserved.
                float height = currentPage.Current.footer.layout(e.Graphics, null, bounds.Left, 0, currentPage.Current.columnPos, bounds.Width);
                currentPage.Current.footer.layout(e.Graphics, null, bounds.Left, e.MarginBounds.Bottom - height, currentPage.Current.columnPos, bounds.Width);
                printLine(currentPage.Current.footer, e.Graphics, bounds);
            }
            e.HasMorePages = currentPage.MoveNext();
            if (!e.HasMorePages)
            {
                textPages = null;
            }
        }

        /// <summary>
        /// Print runs only after the user confirms the print dialog. It then fires the same
        /// PrintPage sequence the preview uses.
        /// </summary>
        public void ConfigureAndPrint(IWin32Window owner)
        {
            PrintDocument document = new PrintDocument();
            document.PrintPage += document_PrintPage;
            document.DocumentName = documentName;
            PrintDialog dialog = new PrintDialog();
            dialog.Document = document;
			if (dialog.ShowDialog (owner) == DialogResult.OK)
			{
				document.Print ();
			}
        }

        /// <summary>
        /// A preview dialog whose handlers open print and page-setup dialogs for the same Document.
        /// </summary>
        class MyPreviewDialog : PrintPreviewDialog
        {
            public MyPreviewDialog()
                : base()
            {
            }

            protected override void OnLoad(EventArgs e)
            {
                base.OnLoad(e);
            }

            private void printItem_Click(object sender, EventArgs e)
            {
                PrintDialog dialog = new PrintDialog();
                dialog.Document = Document;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    dialog.Document.Print();
                }
            }

            private void pageSetupItem_Click(object sender, EventArgs e)
            {
                PageSetupDialog dialog = new PageSetupDialog();
                dialog.Document = this.Document;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // After new page settings, invalidating the preview makes it run the page
                    // events again. Because textPages was cleared after the previous last page,
                    // the layout is rebuilt for the new margins.
                    PrintPreviewControl.InvalidatePreview();
                }
            }

        };

		/// <summary>
		/// Splits one tab's keys by sub-device index 0 through 5 and adds one titled section for
		/// each index that yields printable settings. Keys that are used are removed from the
		/// caller's list.
		/// </summary>
		private static void GeneratePrintSection (PrintSections printData, ConfigTranslator cI, KavSet config, SortedSet<string> processed, string section, List<string> keys)
		{
			List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>> ();
			if(keys.Count > 0)
			{
				for (int i = 0; i <= 5; i++)
				{
					values = new List<KeyValuePair<string, string>> ();
					// This query is lazy and reads keys. It is turned into a list before the
					// removals, so the list is not changed while it is being enumerated.
					IEnumerable<String> subDevice = keys.Where (x => new Comms.ObjectName (x).SubDeviceIndex == i);
					values.AddRange (cI.printSettings (subDevice, config, processed));
					if (values.Count > 0)
					{
						foreach (String key in subDevice.ToList())
						{
							keys.Remove (key);
						}
						// Keys such as "(ETH1) Speed" lose everything up to the first ')' and then
						// leading whitespace, giving "Speed". They move to the end of the list,
						// and with the whitespace gone buildPages does not treat them as indented
						// group members.
						foreach (KeyValuePair<string, string> keyValuePair in values.Where (x => x.Key.StartsWith ("(ETH")).ToList())
						{
							values.Remove (keyValuePair);
							values.Add (new KeyValuePair<string, string> (keyValuePair.Key.Substring (keyValuePair.Key.IndexOf (')') + 1).TrimStart(new char[0]), keyValuePair.Value));
						}
						cI.groupPrintSettings (values);
						string subSection = section;
						String[] subSections = section.Split(new char[] {';'});
						// Names carry the sub-device for Network sections and for any index above
						// 0. A "Network;Ports" section at index i becomes "Network
						// (<subDeviceID(i)>) / Ports". A plain "Time" section at index 0 stays
						// "Time".
						if(section.StartsWith("Network") || i > 0) {
							subSection = string.Format("{0} ({1})", subSections.First(), Comms.ObjectName.subDeviceID(i));
						}				
						if(subSections.Length > 1) {
							subSection += string.Format(" / {0}", subSections.Last());
						}
						printData.Add (new KeyValuePair<string, List<KeyValuePair<string, string>>> (subSection, values));
					}
				}
			}
		}

		/// <summary>
		/// Builds the list of sections to print. It starts with "Unit Info", from fixed identity
		/// keys plus the tool's version, then adds one or more sections for each enabled tab. The
		/// translator is created from the first embedded resource whose name contains
		/// object_friendly_sorted.txt.
		/// </summary>
		public static PrintSections GeneratePrintSections (List<Solrenor.UnitWindow.UserTabControl> tabs, KAV.KavSet config, ObjectMetadata metadata)
        {
			PrintSections printData = new PrintSections ();
			var resourceNames = typeof(Solrenor.Config.PrintSections).Assembly.GetManifestResourceNames ();
			var details = typeof(Solrenor.Config.PrintSections).Assembly.GetManifestResourceStream(resourceNames.First(x => x.Contains ("object_friendly_sorted.txt")));
			ConfigTranslator configTranslator = new ConfigTranslator (metadata, details);
			List<string> unitName = new List<String> () {"system.unitname", "system.product_code", "snmp.sysDescr", "system.sub_device_index", "system.mac_address"};
			// Uses the same serial-number preference as the constructor, so the report body and
			// its title name the same serial.
			if (config.ContainsKey ("system.clock_serial_number")) {
				unitName.Add ("system.clock_serial_number");
			} else {
				unitName.Add ("system.serial_number");
			}
			List<KeyValuePair<string, string>> unitSetting = new List<KeyValuePair<string, string>> ();
			unitSetting.AddRange (configTranslator.printSettings (unitName, config, null));
			unitSetting.Add (new KeyValuePair<string, string> ("Configuration tool version", Application.ProductVersion));
            printData.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>("Unit Info", unitSetting));
			// Tabs write their extra print values into localConfig, which is filled from config
			// through Set first. Every tab, enabled or not, contributes before any section is
			// generated, because sections are read from localConfig.
			KavSet localConfig = new KavSet ();
			localConfig.Set (config, false);
			// One processed set is shared by every section call, so ConfigTranslator sees the
			// whole report's history in a single set.
			SortedSet<string> processed = new SortedSet<string>();
			foreach (Solrenor.UnitWindow.UserTabControl tab in tabs) {
				tab.GetAdditionalPrintConfig (localConfig);
			}
			foreach (Solrenor.UnitWindow.UserTabControl tab in tabs) {
				if (tab.Enabled) {
					// The Network tab is printed per sub-tab, with names of the form
					// "Network;<sub-tab>" that GeneratePrintSection splits into a heading.
					if (tab.PanelName == "Network") {
						foreach (Solrenor.UnitWindow.UserTabControl subTab in tab.MySubTabs) {
							string subSection = tab.PanelName + ";" + subTab.PanelName;
							GeneratePrintSection (printData, configTranslator, localConfig, processed, subSection, subTab.GetPrintObjects());
						}
					} else {
						GeneratePrintSection (printData, configTranslator, localConfig, processed, tab.PanelName, tab.GetPrintObjects());
					}
				}
			}
			return printData;
        }
    }
}
