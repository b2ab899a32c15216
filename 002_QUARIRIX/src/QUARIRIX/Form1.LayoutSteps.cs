/*
 * Lays out the main window for its current size and drives the brake value for a training program.
 * Form1_SizeChanged repositions and rescales controls from the form's Width and Height and from
 * stored original coordinates. button14_Click and usaTabella both write a brake target into
 * StatoFreno: when ver2[0] is "04" it is paired with modoFreno2, otherwise 5000 is added to the
 * target. carica_tabella fills the rpm-offset and percent arrays that usaTabella reads.
 * esegui_prog_A and esegui_prog_B are called with an elapsed time t and step through trnData using
 * the shared indexALL, appT and offsetT, ending the session with a save prompt and RESET(false).
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Net.Sockets;
using System.ComponentModel.Design.Serialization;
using InTheHand.Net;
using InTheHand.Windows.Forms;
using InTheHand.Net.Sockets;
using TestEra;
using System.IO;
using System.Net.Configuration;
using System.Management;

namespace QUARIRIX
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Rebuilds the layout from the form's current Width and Height plus the *Orig fields and
        /// MinimumSize, so most results do not depend on earlier resizes. Order matters: button11
        /// is placed before the panels sized against it, panel8 before the group box heights, the
        /// group boxes before the labels inside them, and those labels before the icons that follow
        /// their Y.
        /// </summary>
        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            // These offsets are counted back from the right edge (Width) or bottom edge (Height),
            // so the controls using them stay pinned to that side as the window grows.
            int GBr1 = 100;   // basso
            int AddGBr2 = 97; // destra
            int AddGBr3 = 173; // destra
            int AddGBr5 = 152; // basso
            int AddGBr6 = 187; // basso
            int AddGBr7 = 222; // basso
            //Pulsanti
            button1.Location    = new Point(this.Width - (GBr1), button1.Location.Y);
            // The top-row buttons keep their own Y and sit at fixed distances from the right edge.
            // With Width 1000, button12 lands at X 1000 - 231 = 769.
            button12.Location = new Point(this.Width - (GBr1 + 131), button12.Location.Y);
            button6.Location = new Point(this.Width - (GBr1 + 180), button6.Location.Y);
            panel2.Location = new Point(this.Width - (GBr1 + 281), panel2.Location.Y);
            button7.Location = new Point(this.Width - (GBr1 + 328), button7.Location.Y);
            button10.Location   = new Point(this.Width - (GBr1 + 453), button10.Location.Y);
            button13.Location   = new Point(this.Width - (GBr1 + 587), button13.Location.Y);           

            // The right-hand column moves down by half of the extra height over MinimumSize, which
            // keeps it vertically centred. At minimum size each control sits at its stored Y.
            // Example: Height 800 with a minimum of 600 adds 100.
            button14.Location   = new Point(this.Width - (GBr1+10), button14LocationYOrig +  ((this.Height - this.MinimumSize.Height)/2));

            button3.Location    = new Point(this.Width - (AddGBr2 + 25), button3LocationYOrig + ((this.Height - this.MinimumSize.Height) / 2));
            button4.Location    = new Point(this.Width - (AddGBr2 + 25), button4LocationYOrig + ((this.Height - this.MinimumSize.Height) / 2));
            textBox1.Location = new Point(this.Width - (AddGBr2 + 25), textBox1LocationYOrig + ((this.Height - this.MinimumSize.Height) / 2));
            button8.Location = new Point(this.Width - (AddGBr2+10), button8LocationYOrig + ((this.Height - this.MinimumSize.Height) / 2));
            //SCRITTA-QuariRix
            label58.Location = new Point(this.Width - AddGBr2, button4LocationYOrig - 30 + ((this.Height - this.MinimumSize.Height) / 2));
            // textBox_new copies textBox1's position and colours, so the two overlap and look the
            // same.
            textBox_new.Location = textBox1.Location;       
            textBox_new.BackColor = textBox1.BackColor;
            textBox_new.ForeColor = textBox1.ForeColor;

            // The bottom-row buttons are pinned to the bottom-right corner, each 154 to 156 px
            // left of the one before.
            button2.Location    = new Point(this.Width - (AddGBr3), this.Height - (AddGBr5));
            button5.Location    = new Point(this.Width - (AddGBr3 + 154), this.Height - (AddGBr5));
            button11.Location   = new Point(this.Width - (AddGBr3 + 310), this.Height - (AddGBr5));

          
            //Pannelli
            panel1.Location     = new Point(panel1.Location.X, this.Height - (AddGBr6));

            // The width is button11's X minus 20, so this reads button11's new X set just above.
            // The panel's own X is not changed.
            panel1.Width        = button11.Location.X - 20;
            // label13 is kept 4 px narrower and 4 px shorter than its panel.
            label13.Size        = new Size(panel1.Width - 4, panel1.Height - 4);

            panel8.Location     = new Point(panel8.Location.X, this.Height - (AddGBr7));
            panel8.Width        = button11.Location.X - 20;
            label12.Size        = new Size(panel8.Width - 4, panel8.Height - 4);
            // panel3 shares panel8's Y and starts at button11's X.
            panel3.Location     = new Point(button11.Location.X, this.Height - (AddGBr7));

            //Group Box
            float larghezzaGB   = (this.Width - (AddGB)) / rappGB;
            // groupBox1 and groupBox3 share the width (Width - AddGB) / rappGB, truncated to int.
            // groupBox2 uses rappGB2 instead.
            groupBox1.Width     = (int)larghezzaGB;
            groupBox3.Width     = (int)larghezzaGB;

            float larghezzaGB2  = (this.Width - (AddGB)) / rappGB2;
            groupBox2.Width     = (int)larghezzaGB2;

            // Each box grows down to 5 px above panel8's top, which was moved above. The boxes'
            // own Y is left alone.
            groupBox1.Height    = (panel8.Location.Y - groupBox1.Location.Y - 5);
            groupBox2.Height    = (panel8.Location.Y - groupBox2.Location.Y - 5);
            groupBox3.Height    = (panel8.Location.Y - groupBox3.Location.Y - 5);

            // groupBox3 keeps its X, and the other two are chained to its right with 13 px gaps.
            // groupBox1 therefore has to be sized and placed before groupBox2.
            groupBox1.Location  = new Point(groupBox3.Location.X + groupBox3.Width + 13, groupBox1.Location.Y);
            groupBox2.Location  = new Point(groupBox1.Location.X + groupBox1.Width + 13, groupBox2.Location.Y);

            //carica Label
            int dimensioneFont      = (int)Math.Round(this.Height / 20.22f);
            // Both font sizes follow the height, and the small one is a third of the large one
            // (60.66 = 3 × 20.22). Example: Height 700 gives 34.6 and 11.5, rounded to 35 and 12.
            int dimensioneFontAll   = (int)Math.Round(this.Height / 60.66f);

            // The size is clamped to 1 because the Font constructor rejects an em size of zero or
            // less, which a very small Height would produce.
            if (dimensioneFont <= 0) dimensioneFont = 1;
            if (dimensioneFontAll <= 0) dimensioneFontAll = 1;
            // ridimensiona font
            label3.Font     = new Font(label3.Font.FontFamily, dimensioneFont, label3.Font.Style);
            // Each label gets a new Font built from its own family and style, so only the size
            // changes.
            label1.Font     = new Font(label1.Font.FontFamily, dimensioneFont, label1.Font.Style);
            label2.Font     = new Font(label2.Font.FontFamily, dimensioneFont, label2.Font.Style);
            label4.Font     = new Font(label4.Font.FontFamily, dimensioneFont, label4.Font.Style);
            
            label28.Font    = new Font(label28.Font.FontFamily, dimensioneFont, label28.Font.Style);

            label51.Font    = new Font(label51.Font.FontFamily, dimensioneFontAll, label51.Font.Style);
            label52.Font    = new Font(label52.Font.FontFamily, dimensioneFontAll, label52.Font.Style);
            label53.Font    = new Font(label53.Font.FontFamily, dimensioneFontAll, label53.Font.Style);
            label54.Font    = new Font(label54.Font.FontFamily, dimensioneFontAll, label54.Font.Style);
            // ridimensiona box
            label1.Size     = new Size(groupBox3.Width - 5, label1.Height);
            // The full-width labels are 5 px narrower than groupBox3 and keep their height.
            label2.Size     = new Size(groupBox3.Width - 5, label2.Height);
            label3.Size     = new Size(groupBox3.Width - 5, label3.Height);
            label4.Size     = new Size(groupBox3.Width - 5, label4.Height);
            label28.Size    = new Size(groupBox3.Width - 5, label28.Height);

            // label51 and label52 each take half the box width side by side. Their height follows
            // the small font: size 12 gives 20 px.
            label51.Size    = new Size(groupBox3.Width /2, dimensioneFontAll * 2 - 4);
            label52.Size    = new Size(groupBox3.Width / 2, dimensioneFontAll * 2 - 4);
            label53.Size    = new Size(groupBox3.Width / 2, label53.Height);
            label54.Size    = new Size(groupBox3.Width / 2, label54.Height);
            // ridimensiona posizione
            label1.Location     = new Point(label1LocationXOrig,        (int)Math.Round(label1LocationYOrig * (groupBox3.Height / ((label1LocationYOrig - label3.Location.Y) * ((float)groupBox3HeightOrig / ((float)(label1LocationYOrig - label3.Location.Y)))))));
            // The formula multiplies and divides by (YOrig - label3's Y), which cancels whenever
            // that difference is non-zero. What remains is YOrig × groupBox3.Height /
            // groupBox3HeightOrig, rounded, so each label keeps its original fraction of the box
            // height. Example: YOrig 120, original height 300 and current height 450 give 180. X
            // goes back to the stored original.
            label2.Location     = new Point(label2LocationXOrig,        (int)Math.Round(label2LocationYOrig * (groupBox3.Height / ((label2LocationYOrig - label3.Location.Y) * ((float)groupBox3HeightOrig / ((float)(label2LocationYOrig - label3.Location.Y)))))));
            label4.Location     = new Point(label4LocationXOrig,        (int)Math.Round(label4LocationYOrig * (groupBox3.Height / ((label4LocationYOrig - label3.Location.Y) * ((float)groupBox3HeightOrig / ((float)(label4LocationYOrig - label3.Location.Y)))))));
            
            label28.Location    = new Point(label28LocationXOrig,       (int)Math.Round(label28LocationYOrig * (groupBox3.Height / ((label28LocationYOrig - label3.Location.Y) * ((float)groupBox3HeightOrig / ((float)(label28LocationYOrig - label3.Location.Y)))))));
            
            label51.Location    = new Point(label51LocationXOrig,       (int)Math.Round(label51LocationYOrig * (groupBox3.Height / ((label51LocationYOrig - label3.Location.Y) * ((float)groupBox3HeightOrig / ((float)(label51LocationYOrig - label3.Location.Y)))))));
            // label52 starts right after label51, using label51's Width, which was set to half the
            // box width above.
            label52.Location    = new Point((label51LocationXOrig + label51.Width), (int)Math.Round(label52LocationYOrig * (groupBox3.Height / ((label52LocationYOrig - label3.Location.Y) * ((float)groupBox3HeightOrig / ((float)(label52LocationYOrig - label3.Location.Y)))))));
            label53.Location    = new Point(label53LocationXOrig,       (int)Math.Round(label53LocationYOrig * (groupBox3.Height / ((label53LocationYOrig - label3.Location.Y) * ((float)groupBox3HeightOrig / ((float)(label53LocationYOrig - label3.Location.Y)))))));
            label54.Location    = new Point(label54LocationXOrig,       (int)Math.Round(label54LocationYOrig * (groupBox3.Height / ((label54LocationYOrig - label3.Location.Y) * ((float)groupBox3HeightOrig / ((float)(label54LocationYOrig - label3.Location.Y)))))));

            // label_newton takes label28's new position, colour, size and alignment, so the two
            // occupy the same spot.
            label_newton.Location = label28.Location;
            label_newton.ForeColor = label28.ForeColor;
            label_newton.Size = label28.Size;
            label_newton.TextAlign = label28.TextAlign;
            // carica Label
            // ridimensiona font
            label8.Font     = new Font(label8.Font.FontFamily, dimensioneFont, label8.Font.Style);
            // groupBox1's labels get the same font, width and proportional Y scaling, with label9
            // as the reference in the formula and groupBox1HeightOrig as the base height.
            label9.Font     = new Font(label9.Font.FontFamily, dimensioneFont, label9.Font.Style);
            label10.Font    = new Font(label10.Font.FontFamily, dimensioneFont, label10.Font.Style);
            label11.Font    = new Font(label11.Font.FontFamily, dimensioneFont, label11.Font.Style);

            label38.Font    = new Font(label38.Font.FontFamily, dimensioneFont, label38.Font.Style);

            // ridimensiona box
            label8.Size     = new Size(groupBox1.Width - 5, label8.Height);
            label9.Size     = new Size(groupBox1.Width - 5, label9.Height);
            label10.Size    = new Size(groupBox1.Width - 5, label10.Height);
            label11.Size    = new Size(groupBox1.Width - 5, label11.Height);

            label38.Size    = new Size(groupBox1.Width - 5, label38.Height);
            // ridimensiona posizione
            label10.Location    = new Point(label10LocationXOrig,       (int)Math.Round(label10LocationYOrig * (groupBox1.Height / ((label10LocationYOrig - label9.Location.Y) * ((float)groupBox1HeightOrig / ((float)(label10LocationYOrig - label9.Location.Y)))))));
            label11.Location    = new Point(label11LocationXOrig,       (int)Math.Round(label11LocationYOrig * (groupBox1.Height / ((label11LocationYOrig - label9.Location.Y) * ((float)groupBox1HeightOrig / ((float)(label11LocationYOrig - label9.Location.Y)))))));
            label8.Location     = new Point(label8LocationXOrig,        (int)Math.Round(label8LocationYOrig * (groupBox1.Height / ((label8LocationYOrig - label9.Location.Y) * ((float)groupBox1HeightOrig / ((float)(label8LocationYOrig - label9.Location.Y)))))));

            label38.Location    = new Point(label38LocationXOrig,       (int)Math.Round(label38LocationYOrig * (groupBox1.Height / ((label38LocationYOrig - label9.Location.Y) * ((float)groupBox1HeightOrig / ((float)(label38LocationYOrig - label9.Location.Y)))))));

            // label_bpm and label59 copy label10's and label11's geometry and font after those
            // were rescaled, so these lines must stay below that rescaling.
            label_bpm.Location = label10.Location;
            label_bpm.Font = label10.Font;
            label_bpm.TextAlign = label10.TextAlign;
            label_bpm.Size = label10.Size;

            label59.Location = label11.Location;
            label59.Size = label11.Size;
            label59.Font = label11.Font;
            label59.TextAlign = label11.TextAlign;
            // carica Label
            // ridimensiona font
            label14.Font    = new Font(label14.Font.FontFamily, dimensioneFont, label14.Font.Style);
            // groupBox2's labels follow the same scheme, with label17 as the reference and
            // groupBox2HeightOrig as the base height.
            label15.Font    = new Font(label15.Font.FontFamily, dimensioneFont, label15.Font.Style);
            label16.Font    = new Font(label16.Font.FontFamily, dimensioneFont, label16.Font.Style);
            label17.Font    = new Font(label17.Font.FontFamily, dimensioneFont, label17.Font.Style);

            label39.Font    = new Font(label39.Font.FontFamily, dimensioneFont, label39.Font.Style);
            // ridimensiona box
            label14.Size    = new Size(groupBox2.Width - 5, label14.Height);
            label15.Size    = new Size(groupBox2.Width - 5, label15.Height);
            label16.Size    = new Size(groupBox2.Width - 5, label16.Height);
            label17.Size    = new Size(groupBox2.Width - 5, label17.Height);
            label39.Size    = new Size(groupBox2.Width - 5, label39.Height);
            // ridimensiona posizione
            label14.Location    = new Point(label14LocationXOrig,        (int)Math.Round(label14LocationYOrig * (groupBox2.Height / ((label14LocationYOrig - label17.Location.Y) * ((float)groupBox2HeightOrig / ((float)(label14LocationYOrig - label17.Location.Y)))))));
            label15.Location    = new Point(label15LocationXOrig,       (int)Math.Round(label15LocationYOrig * (groupBox2.Height / ((label15LocationYOrig - label17.Location.Y) * ((float)groupBox2HeightOrig / ((float)(label15LocationYOrig - label17.Location.Y)))))));
            label16.Location    = new Point(label16LocationXOrig,       (int)Math.Round(label16LocationYOrig * (groupBox2.Height / ((label16LocationYOrig - label17.Location.Y) * ((float)groupBox2HeightOrig / ((float)(label16LocationYOrig - label17.Location.Y)))))));

            label39.Location    = new Point(label39LocationXOrig,       (int)Math.Round(label39LocationYOrig * (groupBox2.Height / ((label39LocationYOrig - label17.Location.Y) * ((float)groupBox2HeightOrig / ((float)(label39LocationYOrig - label17.Location.Y)))))));

            // label19 is right-aligned inside groupBox2: its X is the box width minus its own
            // width minus 3 px.
            label19.Location    = new Point((groupBox2.Width - label19.Width - 3), (int)Math.Round(label19LocationYOrig * (groupBox2.Height / ((label19LocationYOrig - label17.Location.Y) * ((float)groupBox2HeightOrig / ((float)(label19LocationYOrig - label17.Location.Y)))))));

            //POSIZIONE DEI PIONCINI
            pictureBox3.Location    = new Point((groupBox3.Location.X - 89), pictureBox3.Location.Y);
            // The icons and captions form a column at fixed offsets to the left of groupBox3's X.
            // pictureBox3 and label7 keep their own Y.
            label7.Location         = new Point((groupBox3.Location.X - 98), label7.Location.Y);

            // These take groupBox2's Y plus the Y of one of its labels, so they line up with that
            // label row after the rescaling above, which must run first.
            pictureBox2.Location    = new Point((groupBox3.Location.X - 86), groupBox2.Location.Y + label16.Location.Y + 1);
            label6.Location         = new Point((groupBox3.Location.X - 93), groupBox2.Location.Y + label16.Location.Y + 45);

            // A null or "01" value in ver2[1] selects the first set of offsets. Any other value
            // selects the second set, which places each icon and caption a few pixels higher.
            if (eradll.ver2[1] == null || eradll.ver2[1] == "01")
            {
                //ERA_FW_01_SupRotation_015
                pictureBox1.Location = new Point((groupBox3.Location.X - 100), groupBox2.Location.Y + label15.Location.Y + 1);
                label5.Location    = new Point((groupBox3.Location.X - 95) , groupBox2.Location.Y + label15.Location.Y + 45);

                pictureBox4.Location = new Point((groupBox3.Location.X - 90), groupBox2.Location.Y + label14.Location.Y + 6);
                // pictureBox4 and pictureBox7 share one spot in both branches.
                pictureBox7.Location = new Point((groupBox3.Location.X - 90), groupBox2.Location.Y + label14.Location.Y + 6);
                label22.Location = new Point((groupBox3.Location.X - 91), groupBox2.Location.Y + label14.Location.Y + 65);
                label21.Location = new Point((groupBox3.Location.X - 107), groupBox2.Location.Y + label14.Location.Y + 50);

                pictureBox5.Location = new Point((groupBox3.Location.X - 102), groupBox2.Location.Y + label39.Location.Y + 4);
            }
            else
            {
                //ERA_FW_02_SupRotation_20160801
                pictureBox1.Location = new Point((groupBox3.Location.X - 100), groupBox2.Location.Y + label15.Location.Y - 2);
                label5.Location = new Point((groupBox3.Location.X - 95), groupBox2.Location.Y + label15.Location.Y + 42);

                pictureBox4.Location = new Point((groupBox3.Location.X - 90), groupBox2.Location.Y + label14.Location.Y);
                pictureBox7.Location = new Point((groupBox3.Location.X - 90), groupBox2.Location.Y + label14.Location.Y);
                label22.Location = new Point((groupBox3.Location.X - 91), groupBox2.Location.Y + label14.Location.Y + 59);
                label21.Location = new Point((groupBox3.Location.X - 107), groupBox2.Location.Y + label14.Location.Y +44);


                pictureBox5.Location = new Point((groupBox3.Location.X - 86), groupBox2.Location.Y + label39.Location.Y + 1);
            }

            // These last three follow label39's row with the same offsets whatever ver2[1] holds.
            label29.Location    = new Point((groupBox3.Location.X - 95),  groupBox2.Location.Y + label39.Location.Y + 41);

            pictureBox8.Location = new Point((groupBox3.Location.X - 82),  groupBox2.Location.Y + label39.Location.Y + 4);
            label55.Location = new Point((groupBox3.Location.X - 88), groupBox2.Location.Y + label39.Location.Y +48);
        }

        /// <summary>
        /// Toggles the mode recorded in StatoFrenoAuto, shown by button14's text colour: lime for
        /// on, gray for off. With "04" in ver2[0], the current state comes from
        /// eradll.user.statoauto and the mode is sent through modoFreno2. Other firmware encode
        /// everything in StatoFreno, where 5000 and above means the mode is on.
        /// </summary>
        private void button14_Click(object sender, EventArgs e)
        {
            if (eradll.ver2[0] == "04")
            {
                if (eradll.user.statoauto == 1)
                {
                    // Switching off on "04" means modoFreno2 0 with StatoFreno 4.
                    modoFreno2 = 0;
                    StatoFreno = 4;
                    //indicatore stato freno (start/stop)
                    button14.BackColor = Color.Black;
                    button14.ForeColor = Color.Gray;
                    StatoFrenoAuto = false;
                }
                else
                {
                    modoFreno2 = 1;
                    button14.BackColor = Color.Black;
                    button14.ForeColor = Color.LimeGreen;
                    StatoFrenoAuto = true;
                    int tempIntStatoFreno;
                    // label1Potenza is text, and anything unparsable becomes 0. The (short) cast
                    // keeps only the low 16 bits in the default unchecked context, so values above
                    // 32767 wrap.
                    if (!int.TryParse(label1Potenza, out tempIntStatoFreno)) tempIntStatoFreno = 0;
                    StatoFreno = (short)(tempIntStatoFreno);
                }
            }
            else
            {
                // Below 5000 the mode is off, so it is switched on with 5000 added to the target.
                // Example: "200" gives 5200.
                if (StatoFreno < 5000)
                {
                    button14.BackColor = Color.Black;
                    button14.ForeColor = Color.LimeGreen;
                    StatoFrenoAuto = true;
                    int tempIntStatoFreno;
                    if (!int.TryParse(label1Potenza, out tempIntStatoFreno)) tempIntStatoFreno = 0;
                    StatoFreno = (short)(5000 + tempIntStatoFreno);
                }
                else
                {
                    // When switching off with datiMot set, StatoFreno becomes the index of the
                    // Freno_Pos entry nearest to eradll.user.motore.
                    if (datiMot)
                    {
                        int i;
                        // The scan finds the first entry greater than motore. If none is greater,
                        // the index stays at maxF. The loop reads indexes 0 to maxF inclusive, so
                        // Freno_Pos needs at least maxF + 1 entries.
                        int iVero = maxF;
                        for (i = 0; i <= maxF; i++)
                        {
                            if (eradll.user_bu.Freno_Pos[i] > eradll.user.motore)
                            {
                                iVero = i;
                                break;
                            }
                        }
                        if (iVero > 0)
                        {
                            // The index steps back only when the previous entry is strictly
                            // nearer, so a tie keeps the higher index. Example: entries 0, 10, 20,
                            // 30 with motore 14 stop the scan at index 2; 6 > 4, so index 1 is
                            // used.
                            if (Math.Abs(eradll.user_bu.Freno_Pos[iVero] - eradll.user.motore) > Math.Abs(eradll.user_bu.Freno_Pos[iVero - 1] - eradll.user.motore))
                            {
                                iVero -= 1;
                            }
                        }
                        StatoFreno = (short)iVero;
                    }
                    else
                    {
                        if (eradll.ver2[0] == "04")
                        {
                            modoFreno2 = 0;
                            StatoFreno = 5;
                        }
                        else
                        {
                            // Without datiMot, StatoFreno is set to 5, the same value written when
                            // a program ends.
                            StatoFreno = 5;
                        }
                    }
                    //indicatore stato freno (start/stop)
                    button14.BackColor = System.Drawing.Color.Black;
                    button14.ForeColor = System.Drawing.Color.Gray;
                    StatoFrenoAuto = false;
                }
            }
        }

        /// <summary>
        /// Builds the version strings, loads the AllenamentiEseguiti table into database1DataSet,
        /// sets the below-40 flag used by esegui_prog_A and parses the firmware number.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {

            try
            {
                // The OS name comes from Microsoft.VisualBasic's ComputerInfo. If building this
                // string throws, the fallback keeps only the app version.
                APP_OS_VERSION = new Microsoft.VisualBasic.Devices.ComputerInfo().OSFullName + ";AppVersion : " + eradll.verSoft + ";" + eradll.ver;
            }
            catch
            {
                APP_OS_VERSION = "AppVersion : " + eradll.verSoft;
            }
            // The JSON variant is the same string with ";json" appended.
            APP_OS_VERSION_JSON = APP_OS_VERSION + ";json";

                this.allenamentiEseguitiTableAdapter.Fill(this.database1DataSet.AllenamentiEseguiti);
            // Only the existence of this file is checked, not its contents. It turns on the
            // low-cadence skip in esegui_prog_A for steps whose vett_prog[5] is 130 or less.
            if (File.Exists(@"C:\QUARIRIX\QUARIRIX\MagDays\s4.md"))
            {
                controllo_sotto_40_abilitato = true;
            }

            try
            {
                // Drops the first character of ver2[2] and parses the rest; for example "x7" gives
                // 7. A failed parse stores 0. An exception, such as a null or empty entry or a
                // short array, is swallowed and leaves the field as it was.
                Int32.TryParse(eradll.ver2[2].Substring(1),out firmware_version_last_number);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// fTC is cleared whenever textBox1 loses focus.
        /// </summary>
        private void textBox1_Leave(object sender, EventArgs e)
        {
            fTC = false;
        }

        /// <summary>
        /// Double-clicking this status label sets cntAdbg and cntAdbg2 back to 0.
        /// </summary>
        private void toolStripStatusLabel8_DoubleClick(object sender, EventArgs e)
        {
            cntAdbg = 0;
            cntAdbg2 = 0;
        }

        private void Form1_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// The Up and Down arrows run button3's and button4's Click handlers through PerformClick.
        /// Other keys are ignored.
        /// </summary>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    button3.PerformClick();
                    break;
                case System.Windows.Forms.Keys.Down:
                    button4.PerformClick();
                    break;
            }
        }
        /// <summary>
        /// Adjusts the current step's power from the gap between the rpm in label2 and the step's
        /// target rpm. It uses the rows loaded by carica_tabella, each pairing an rpm offset with a
        /// percent, and writes the result to StatoFreno with the same encoding as button14_Click.
        /// </summary>
        private void usaTabella()
        {
            int tmp_w, tmp_w_n, tmp_rpm, tmp_perc, tmp_rpm_target, tmp_rpm_next, tmp_rpm_offset;

            // Unparsable values count as 0, so an empty table row has offset 0 and percent 0 and
            // changes nothing.
            if (!int.TryParse(label2.Text, out tmp_rpm)) tmp_rpm = 0;
            if (!int.TryParse(trnData[indexALL].rpm, out tmp_rpm_target)) tmp_rpm_target = 0;
            if (!int.TryParse(trnData[indexALL].watt, out tmp_w)) tmp_w = 0;
            tmp_w_n = tmp_w;            
            // Rows are checked in file order. vett_adatta_watt is indexed alongside, so it must be
            // at least as long as vett_adatta_rpm.
            for (int i=0; i<vett_adatta_rpm.Length;i++)
            {
                if (!int.TryParse(vett_adatta_rpm[i], out tmp_rpm_offset)) tmp_rpm_offset = 0;
                if (i < vett_adatta_rpm.Length - 1)
                {
                    if (!int.TryParse(vett_adatta_rpm[i+1], out tmp_rpm_next)) tmp_rpm_next = 0;
                }
                else
                    tmp_rpm_next = 0;
                if (!int.TryParse(vett_adatta_watt[i], out tmp_perc)) tmp_perc = 0;
                // Flipping the sign makes the formula below add the table percent: w - (w/100) ×
                // (-p) = w + w × p / 100. Example: watt 200 with "10" gives 220, and with "-10"
                // gives 180.
                tmp_perc *= -1;
                // A positive offset applies once rpm is at least target plus offset. The scan does
                // not stop here, so when several such rows match, the last one wins.
                if (tmp_rpm_offset > 0)
                {
                    if (tmp_rpm >= tmp_rpm_target + tmp_rpm_offset)
                    {
                        // Each match recomputes from the step's original watt, so the adjustments
                        // of several rows never stack.
                        tmp_w_n = (int)((tmp_w) - ((tmp_w / 100f) * tmp_perc));
                    }
                }
                else if (tmp_rpm_offset == 0)
                {
                    // A zero-offset row applies at any rpm, but only when its table percent is
                    // positive.
                    if (tmp_perc < 0)
                    {
                        tmp_w_n = (int)((tmp_w) - ((tmp_w / 100f) * tmp_perc));
                    }
                    else
                    { }
                }
                else if (tmp_rpm_offset < 0)
                {
                    // A negative offset applies when rpm is at or below target plus offset, and it
                    // ends the scan, so the first matching negative row decides. Example: target
                    // 90 with offset -5 matches at rpm 80, since 80 ≤ 85.
                    if (tmp_rpm <= tmp_rpm_target + tmp_rpm_offset)
                    {
                        tmp_w_n = (int)((tmp_w) - ((tmp_w / 100f) * tmp_perc));
                        break;
                    }
                }
                else
                    tmp_w_n = tmp_w;

            }
            // Nothing is sent for 0 or less. If no row matched, the step's own watt is sent
            // unchanged. On "04" the value goes straight into StatoFreno with modoFreno2 1;
            // otherwise 5000 is added, as in button14_Click.
            if (tmp_w_n > 0)
            {
                if (eradll.ver2[0] == "04")
                {
                    modoFreno2 = 1;
                    StatoFreno = (short)tmp_w_n;
                }
                else
                {
                    StatoFreno = (short)(5000 + tmp_w_n);
                }
            }            
        }
        /// <summary>
        /// Fills vett_adatta_rpm and vett_adatta_watt from a semicolon-separated file in the
        /// executable's folder. tab 1 picks tab_pers.csv, tab 2 picks tab_new.csv, and 0 or any
        /// other value picks tab_default.csv.
        /// </summary>
        private void carica_tabella(int tab)
        {
            string filename;
            if (tab == 0)
            {
                filename = Path.GetDirectoryName(Application.ExecutablePath) + @"\tab_default.csv";
            }
            else if (tab == 1)
            {
                filename = Path.GetDirectoryName(Application.ExecutablePath) + @"\tab_pers.csv";
            }
            else if (tab == 2)
            {
                filename = Path.GetDirectoryName(Application.ExecutablePath) + @"\tab_new.csv";
            }
            else
            {
                filename = Path.GetDirectoryName(Application.ExecutablePath) + @"\tab_default.csv";
            }

                string line;
                string[] seg;
                StreamReader sRR;
                StreamWriter sRW;

                // A missing file is first created with the single line ";". That line parses as
                // one row of empty fields, which usaTabella treats as offset 0 and percent 0.
                if (!System.IO.File.Exists(filename))
                {
                    sRW = new StreamWriter(filename, false);
                    sRW.WriteLine(";");
                    sRW.Close();
                }

                // The second argument turns off byte-order-mark detection.
                sRR = new StreamReader(filename, false);
                // One line is read per array slot, up to vett_adatta_rpm.Length lines, and extra
                // lines are ignored. The first field is the rpm offset and the second is the
                // percent.
                for (int k = 0; k < vett_adatta_rpm.Length; k++)
                {
                    try
                    {
                        // Past the end of the file, ReadLine returns null and Split throws. The
                        // catch leaves that slot holding its previous value, so a shorter file
                        // keeps the tail of a table loaded earlier. A line without ';' sets the
                        // rpm entry and leaves the watt entry unchanged.
                        line = sRR.ReadLine();
                        seg = line.Split(';');

                        vett_adatta_rpm[k] = seg[0];
                        vett_adatta_watt[k] = seg[1];
                    }
                    catch { }
                }
                sRR.Close();
        }
        /// <summary>
        /// On each call with elapsed time t, moves to the next step when the current one has run
        /// out. It also skips ahead when rpm falls below 40 after passing 48, and starts timer_rpm
        /// for the current step's cadence ramp.
        /// </summary>
        private void esegui_prog_A(uint t)
        {
            label_newton.Visible = false;
            label58.Visible = false;
            label38.Text = "";

            // appT is the current step's start on the same clock as t + offsetT, and the step ends
            // once that time passes appT plus the step's tempo. Example: appT 60 and tempo 120
            // switch once t + offsetT exceeds 180.
            if ((appT + trnData[indexALL].tempo) - ((int)t + offsetT) < 0)
            {
                appT += trnData[indexALL].tempo;
                timer_step.Enabled = false;
                timer_rpm.Enabled = false;
                // The finished row's watt, the field usaTabella reads as the step's power, is
                // reset from vett_prog[2].
                trnData[indexALL].watt = trnData[indexALL].vett_prog[2];                
                indexALL++;

                // The session ends after the last of nrig rows or at a row with tempo 0. The index
                // test comes first, so a row beyond nrig is not read for its tempo.
                if (indexALL > nrig - 1 || trnData[indexALL].tempo == 0)
                {
                    label8.Text = "-";
                    label9.Text = "-";
                    label10.Text = "-";
                    label11.Text = "-";
                    label38.Text = "-";
                    label39.Text = "-";
                    label17.Text = "-";
                    label16.Text = "-";
                    label19.Text = "";

                    label15.Text = "-";
                    label14.Text = "-";

                    // At the end the brake value goes to 5, and on "04" modoFreno2 is also
                    // cleared.
                    if (eradll.ver2[0] == "04")
                    {
                        modoFreno2 = 0;
                        StatoFreno = 5;
                    }
                    else
                    {
                        StatoFreno = 5;
                    }

                    // fSTART and fCampiona are cleared and the buttons recoloured. The save prompt
                    // appears only when ver2[1] is not "01", and RESET(false) runs either way
                    // before returning.
                    fSTART = false;
                    button10.ForeColor = System.Drawing.Color.Lime;
                    button12.ForeColor = System.Drawing.Color.DarkGray;
                    label13.Text = "End of Training";

                    fCampiona = -1;
                    if (eradll.ver2[1] != "01")
                    {
                        if (MessageBox.Show("Vuoi salvare l'allenamento ?", "Salva Dati", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            save_data();
                        }
                        else
                        {
                            //invia il comando di aggiornamento dati per svuotare il buffer ed evitare valori indesiderati negli allenamenti successivi
                            uploadF_new(countA, 1);
                        }
                    }
                    RESET(false);
                    return;
                }
                // primaV is set each time a new step begins.
                primaV = true;
            }

            int tmp_rpm, tmp_watt;
            if (!int.TryParse(label2.Text, out tmp_rpm)) tmp_rpm = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[5], out tmp_watt)) tmp_watt = 0;
            bool controllo_attivo = false;
            // The low-cadence check is always on for steps above 130 at vett_prog[5]. At or below
            // that, it depends on the flag set in Form1_Load.
            if (tmp_watt > 130)
            {
                controllo_attivo = true;
            }
            else
            {
                controllo_attivo = controllo_sotto_40_abilitato;
            }
            // app_rpm_A arms the check only after rpm passes 48, so low rpm early in a step does
            // not skip it.
            if (tmp_rpm > 48 && app_rpm_A == false && controllo_attivo)
            {
                app_rpm_A = true;
            }

            // Once armed, a drop below 40 ends the current step early and moves on to the next
            // one.
            if ((tmp_rpm < 40) & app_rpm_A == true)
            {
                trnData[indexALL].watt = trnData[indexALL].vett_prog[2];
                app_rpm_A = false;
                app_rpm_AT = false;
                innesco_sotto_40 = false;


                this.timer_sotto_rpm.Enabled = false;
                // offsetT is rebuilt so that t + offsetT equals the end of the current step, the
                // sum of its tempo and all earlier ones. appT is set to that same point, the start
                // of the next step. Example: tempos 60 and 120, indexALL 1 and t 100 give offsetT
                // 180 - 100 = 80 and appT 180.
                offsetT = 0;
                for (int i = 0; i < indexALL; i++)
                {
                    offsetT += trnData[i].tempo;
                }
                offsetT += trnData[indexALL].tempo - (int)t;
                appT = (int)t + offsetT;
                indexALL++;
                timer_step.Enabled = false;
                timer_rpm.Enabled = false;

                // If the step skipped to was the last, the same end-of-session handling as above
                // runs.
                if (indexALL > nrig - 1 || trnData[indexALL].tempo == 0)
                {
                    label8.Text = "-";
                    label9.Text = "-";
                    label10.Text = "-";
                    label11.Text = "-";
                    label38.Text = "-";
                    label39.Text = "-";
                    label17.Text = "-";
                    label16.Text = "-";
                    label19.Text = "";
                    label15.Text = "-";
                    label14.Text = "-";
                    if (eradll.ver2[0] == "04")
                    {
                        modoFreno2 = 0;
                        StatoFreno = 5;
                    }
                    else
                    {
                        StatoFreno = 5;
                    }

                    fSTART = false;
                    button10.ForeColor = System.Drawing.Color.Lime;
                    button12.ForeColor = System.Drawing.Color.DarkGray;
                    label13.Text = "End of Training";

                    fCampiona = -1;
                    if (eradll.ver2[1] != "01")
                    {
                        if (MessageBox.Show("Vuoi salvare l'allenamento ?", "Salva Dati", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            save_data();
                        }
                        else
                        {
                            //invia il comando di aggiornamento dati per svuotare il buffer ed evitare valori indesiderati negli allenamenti successivi
                            uploadF_new(countA, 1);
                        }
                    }
                    RESET(false);
                    return;
                }
                primaV = true;
            }

            int tmp_c0, tmp_c_f, tmp_t_s, tmp_t_f, tmp_dur;
            // Unparsable fields count as 0, except t_s at index 15, which defaults to 1.
            if (!int.TryParse(trnData[indexALL].vett_prog[11], out tmp_c0)) tmp_c0 = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[12], out tmp_c_f)) tmp_c_f = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[8], out tmp_dur)) tmp_dur = 0;
            if (!int.TryParse(trnData[indexALL].vett_prog[15], out tmp_t_s)) tmp_t_s = 1;

            // The cadence ramp is timed only when duration, start cadence and end cadence are all
            // set and differ, and at least one whole t_s step fits in the change.
            if (tmp_dur != 0 && tmp_c0!=0 && tmp_c_f!=0 && tmp_c_f != tmp_c0 && tmp_t_s != 0 && Math.Abs(tmp_c_f - tmp_c0) / tmp_t_s != 0)
            {
                // Seconds between 1-rpm ramp ticks. Example: dur 60, c0 80, c_f 100, t_s 5 gives
                // 60 / (20 / 5) = 15 s. Integer division: if t_s is larger than the cadence
                // change, or parses to 0, the ramp is not timed (see above).
                tmp_t_f = tmp_dur / ((Math.Abs(tmp_c_f - tmp_c0))/tmp_t_s);
            }
            else
            {
                tmp_t_f = 0;
            }
            // tmp_t_f is multiplied by 1000 because Interval is in milliseconds. This runs on
            // every call, so the timer is re-enabled after a step change switched it off, but only
            // while eradll.user.Velocita is non-zero.
            if ((tmp_t_f > 0) && eradll.user.Velocita != 0)
            {
                timer_rpm.Interval = tmp_t_f * 1000;
                timer_rpm.Enabled = true;
            }  
            
        }

        /// <summary>
        /// Performs the same step advance and session end as esegui_prog_A, without the low-cadence
        /// skip or the cadence ramp. It also sets primo_step_tempo on each new step.
        /// </summary>
        private void esegui_prog_B(uint t)
        {
            label_newton.Visible = false;
            label58.Visible = false;

            if ((appT + trnData[indexALL].tempo) - ((int)t + offsetT) < 0)
            {
                appT += trnData[indexALL].tempo;
                timer_step.Enabled = false;
                timer_rpm.Enabled = false;
                trnData[indexALL].watt = trnData[indexALL].vett_prog[2];
                indexALL++;

                if (indexALL > nrig - 1 || trnData[indexALL].tempo == 0)
                {
                    label8.Text = "-";
                    label9.Text = "-";
                    label10.Text = "-";
                    label11.Text = "-";
                    label38.Text = "-";
                    label39.Text = "-";
                    label17.Text = "-";
                    label16.Text = "-";
                    label19.Text = "";
                    label15.Text = "-";
                    label14.Text = "-";
                    if (eradll.ver2[0] == "04")
                    {
                        // On "04" the brake-mode command is written into the eradll.USER_TX buffer
                        // through TrainerProtocol.sendMODOFRENO instead of through modoFreno2.
                        // fixed pins the array so the pointer stays valid during the call, and the
                        // unsafe block needs compilation with unsafe code allowed.
                        unsafe
                        {
                            fixed (byte* ptrTX = &eradll.USER_TX[0])
                            {
                                TrainerProtocol.sendMODOFRENO(ptrTX, 0);
                            }
                        }
                        StatoFreno = 5;
                    }
                    else
                    {
                        StatoFreno = 5;
                    }
                    fSTART = false;
                    button10.ForeColor = System.Drawing.Color.Lime;
                    button12.ForeColor = System.Drawing.Color.DarkGray;
                    label13.Text = "End of Training";

                    fCampiona = -1;
                    if (eradll.ver2[1] != "01")
                    {
                        if (MessageBox.Show("Vuoi salvare l'allenamento ?", "Salva Dati", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            save_data();
                        }
                        else
                        {
                            //invia il comando di aggiornamento dati per svuotare il buffer ed evitare valori indesiderati negli allenamenti successivi
                            uploadF_new(countA, 1);
                        }
                    }
                    RESET(false);
                    return;
                }
                primaV = true;
                // primo_step_tempo is set together with primaV whenever a new step starts.
                primo_step_tempo = true;
            }
        }
    }
}
