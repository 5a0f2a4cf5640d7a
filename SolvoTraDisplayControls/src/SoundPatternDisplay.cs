using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SolvoTra.SignalGenerator;

namespace SolvoTra.DisplayControls
{
	/// <summary>
	/// Displays a sound pattern with an optional grid and a position indicator.
	/// </summary>
	public class SoundPatternDisplay : System.Windows.Forms.Panel
	{
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Drawing.Rectangle ControlRect;
        
        private System.Drawing.Image OffScreenImage  = null;
        private System.Drawing.Graphics gOffScreen = null;

        private System.Drawing.Image OffScreenImage2  = null;
        private System.Drawing.Graphics gOffScreen2 = null;

        private System.Drawing.Color m_GridColor		= System.Drawing.Color.Cyan;
        private System.Drawing.Color m_IndicatorColor	= System.Drawing.Color.Aqua;
        private System.Drawing.Color m_PatternColor     = System.Drawing.Color.Aqua;

        private Double m_Indicator = 0;
        private SoundPattern m_SoundPattern = null;

        private bool m_DrawColorGrid	= true;
	    private bool m_Draw_Indicator = true;

        public void Redraw()
        {
            DrawPatternAndGrid();
            Refresh();
        }

        public SoundPattern DisplayedSoundPattern
        {
            get {return m_SoundPattern;}
            // Unlike the other setters, this one does not call Refresh; the new pattern appears on
            // the next paint or through Redraw.
            set
            {
                m_SoundPattern = value;
                DrawPatternAndGrid();
            }
        }

        /// <summary>
        /// Redraws Control with or without grid lines.
        /// Default is true.
        /// </summary>
        public bool DrawColorGrid
        {
            get {return m_DrawColorGrid;}
            set
            {
                m_DrawColorGrid = value;
                DrawPatternAndGrid(); 
                Refresh();
            }
        }
            
        /// <summary>
        /// Redraws the control with or without the indicator line.
        /// </summary>
        public bool DrawIndicator
        {
            get {return m_Draw_Indicator;}
            set
            {
                // The indicator is drawn in OnPaint, so a repaint is enough; the pattern buffer
                // stays as it is.
                m_Draw_Indicator = value;
                Refresh();
            }
        }

        /// <summary>
        /// Sets the color of the Grid.  Defaults to Cyan.
        /// </summary>
        public System.Drawing.Color GridColor
        {
            get {return m_GridColor;}
            set
            {
                m_GridColor = value;
                DrawPatternAndGrid();
                Refresh();
            }
        }
            
        /// <summary>
        /// Sets the position of the indicator as a percentage from the left to the right.
        /// </summary>
        public Double Indicator 
        { 
            get {return m_Indicator;}
            set
            {
                // Values outside 0..100 throw before any state changes.
                if (value > 100 || value < 0)
                    throw new ArgumentOutOfRangeException("Indicator", this, "argument out of range"); 
        
                // Equal values skip both invalidations.
                if (m_Indicator == value)
                    return; // Doesn't need to be redrawn

                // The strip at the old position is invalidated before the value changes, so the
                // old line gets erased; the second call covers the new position. Each strip is
                // three pixels wide around the two-pixel line.
                Invalidate(new Rectangle(GetIndicatorX() - 1, 2, 3, Height - 4));
                m_Indicator = value;
                Invalidate(new Rectangle(GetIndicatorX() - 1, 2, 3, Height - 4));
            }
        }

        /// <summary>
        /// Sets the color of the Indicator with respect to time.  Defaults to Aqua. 
        /// </summary>
        public System.Drawing.Color IndicatorColor
        {
            get {return m_IndicatorColor;}
            set
            {
                m_IndicatorColor = value;
                Refresh();
            }
        }

        /// <summary>
        /// The Color of the pattern. Defaults to Aqua.
        /// </summary>
        public System.Drawing.Color PatternColor
        {
            get {return m_PatternColor;}
            set
            {
                m_PatternColor = value;
                DrawPatternAndGrid();
                Refresh();
            }
        }

        public SoundPatternDisplay()
        {
			
          
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            // The buffers made in SetDimensions need a pattern, so one must exist before the first
            // resize, and be the sine already, which the buffer drawn then shows.
            m_SoundPattern = new SoundPattern(null, 360, 0, 0.100);
            m_SoundPattern.SetAsSine();
            
            InitializeComponent();
           
        }

        /// <summary>
        /// Use only if the grid needs to be redrawn and the control is not about to call for a redraw.
        /// </summary>
        private void DrawPatternAndGrid()
        {

            // All static drawing goes to the second buffer; OnPaint copies it and adds the
            // indicator on top, so moving the indicator needs no redraw of the waveform.
            gOffScreen2.Clear(BackColor);
 

            if (m_DrawColorGrid)
            {
                Int32 columns = 20;
                Int32 rows = 10;
                // columns sets the vertical line count (20 columns wide) and rows the horizontal
                // lines (10 bands high); the lines start at 1 so the edges get no line.
                double dx = (double)Width/(double)columns;
                double dy = (double)Height/(double)rows;

                Pen gridPen = new Pen(m_GridColor);          

                for (int i = 1; i < columns; i++)
                    gOffScreen2.DrawLine(gridPen, (int)(Math.Round(i*dx)), 2, (int)(Math.Round(i*dx)), Height-3);
                    
                for (int i = 1; i < rows; i++)
                    gOffScreen2.DrawLine(gridPen, 2, (int)(Math.Round(i*dy)), Width-3, (int)(Math.Round(i*dy)));
                gridPen.Dispose();
            }

          
            gOffScreen2.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                

            // Pattern samples per pixel across the drawable width, e.g. a length of 360 over a
            // 176-wide control gives 360/171, about 2.1 samples per pixel.
            double dxp = ((double)m_SoundPattern.PatternLength/((double)Width-5));
            Pen myPen = new Pen(m_PatternColor, 2);
            // Maps a sample in -1..1 to a row, with 1 at the top (y 3) and -1 near the bottom.
            // (Height-9)/2 is integer division, so an odd height drops half a pixel.
            Int32 prevY = 3 + (Int32)(Math.Round(((Height-9)/2)*(1 - m_SoundPattern[0])));

            for (UInt16 i = 1; i < Width-5; i++)
            {    
                // The sample index is truncated, not rounded; i stays below Width-5, so i*dxp
                // stays below PatternLength.
                Int32 curY = 3 + (Int32)(Math.Round(((Height-9)/2)*(1 - m_SoundPattern[(UInt16)(i*dxp)])));
                gOffScreen2.DrawLine(myPen, i, prevY, i+1, curY);
                prevY = curY;
            }
            myPen.Dispose();
        }

        private int GetIndicatorX()
        {
            // Maps 0..100 percent to x from 1 to Width-6, keeping the two-pixel line inside the
            // border.
            return (Int32)(Math.Round((Width-7)*(m_Indicator/100.0)))+1;
        }

        private void SetDimensions()
        {
            ControlRect = new Rectangle(0, 0, Width-1, Height-1);
            
            // Both buffers match the current size; they are rebuilt on every resize, and those of
            // the old size released.
            if (OffScreenImage != null)
            {
                gOffScreen.Dispose();
                OffScreenImage.Dispose();
                gOffScreen2.Dispose();
                OffScreenImage2.Dispose();
            }
            OffScreenImage = new Bitmap(Width, Height);
            gOffScreen = Graphics.FromImage(OffScreenImage);
                
            OffScreenImage2 = new Bitmap(Width, Height);
            gOffScreen2 = Graphics.FromImage(OffScreenImage2);

            DrawPatternAndGrid();
        }

        /// <summary>
        /// Buffers are rebuilt before the base handler and Refresh, so painting never uses buffers
        /// of the old size.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            SetDimensions();
            Refresh();

            base.OnResize(e);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
        }

        protected override void OnPaint(PaintEventArgs e )
        {

            // An empty clip region has nothing to copy.
            if (e.ClipRectangle.Width == 0 || e.ClipRectangle.Height == 0)
                return;

            gOffScreen.Clear(BackColor);

            // Base painting and Paint handlers draw into the off-screen buffer, so everything is
            // composed before one copy to the screen.
            PaintEventArgs offPEA = new PaintEventArgs(gOffScreen, e.ClipRectangle);
            base.OnPaint(offPEA);

            // Only the clipped region is copied, both from the pattern buffer and then to the
            // screen.
            gOffScreen.DrawImage(OffScreenImage2, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);

            if (m_Draw_Indicator)
            {           
                gOffScreen.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;            
                Pen myPen = new Pen(m_IndicatorColor, 2);
                int indX = GetIndicatorX();
                gOffScreen.DrawLine(myPen, indX, 3, indX, Height-4);
                myPen.Dispose();
            }
			
            e.Graphics.DrawImage(OffScreenImage, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // SoundPatternDisplay
            // 
            this.Name = "SoundPatternDisplay";
            this.Size = new System.Drawing.Size(176, 80);
        }
        #endregion
	}
}
