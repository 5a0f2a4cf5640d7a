using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SolvoTra.DisplayControls
{
	/// <summary>
	/// The Validating UpDown Control that only allows numeric input, though supports negatives. 
	/// See the ValidateEditText Member.
	/// </summary>   
    public class ValidNumericUpDown : System.Windows.Forms.NumericUpDown
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
	
        /// <summary> 
        /// Allows for the changing of the numbers by individual drag.
        /// </summary>
        private int m_MouseY;

        public ValidNumericUpDown()
        {
			
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);

            InitializeComponent(); 		
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {			
            if ( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Checks for valid text when focus is left.
        /// </summary>
        protected override void OnLeave(System.EventArgs e)
        {            
            // Commits or corrects the typed text before focus moves on, so Value matches what is
            // shown.
            base.ValidateEditText();
            base.OnLeave(e);
        }


        /// <summary>
        /// Stores the mouse position for mouse interaction.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Anchor for vertical drag; only set for the left button, matching the check in
                // OnMouseMove.
                m_MouseY = e.Y;
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Changes the value while the mouse is dragged vertically.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {            
            if (e.Button == MouseButtons.Left)
            {   
                // Pixels moved since the last move event; upward movement gives a positive diff,
                // so dragging up raises the value.
                int diff = m_MouseY - e.Y;
                // Each pixel moves the value by one 400th of the range, e.g. Minimum 0 and Maximum
                // 100 give 0.25 per pixel, so 400 pixels cover the whole range.
                decimal value = this.Value + (Convert.ToDecimal(diff))*((this.Maximum - this.Minimum)/400);

                // Value is clamped to the range here because assigning outside Minimum..Maximum
                // throws.
                if (value < this.Maximum && value > this.Minimum)
                    this.Value = value;
                else if (value >= this.Maximum)
                    this.Value = this.Maximum;
                else
                    this.Value = this.Minimum;

                // Resetting the anchor makes each move event add only the movement since the
                // previous event, not since the button press.
                m_MouseY =e.Y;
            }
            base.OnMouseMove(e);
        }


        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

    }
}
