using System;
using System.Collections.Generic;

namespace DijkstraMove
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.lvDijkstraMove = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.label5 = new System.Windows.Forms.Label();
            this.next_move_timer = new System.Windows.Forms.Timer(this.components);
            this.initial_loadfiles_timer = new System.Windows.Forms.Timer(this.components);
            this.edge_transit_timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lvDijkstraMove
            // 
            this.lvDijkstraMove.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvDijkstraMove.FullRowSelect = true;
            this.lvDijkstraMove.GridLines = true;
            this.lvDijkstraMove.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvDijkstraMove.HideSelection = false;
            this.lvDijkstraMove.Location = new System.Drawing.Point(12, 25);
            this.lvDijkstraMove.MultiSelect = false;
            this.lvDijkstraMove.Name = "lvDijkstraMove";
            this.lvDijkstraMove.Size = new System.Drawing.Size(404, 248);
            this.lvDijkstraMove.TabIndex = 11;
            this.lvDijkstraMove.UseCompatibleStateImageBehavior = false;
            this.lvDijkstraMove.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Command";
            this.columnHeader1.Width = 100;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Parameter";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 9);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(33, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Dijkstra:";
            // 
            // next_move_timer
            // 
            this.next_move_timer.Tick += new System.EventHandler(this.next_move_timer_tick);
            // 
            // initial_loadfiles_timer
            // 
            this.initial_loadfiles_timer.Tick += new System.EventHandler(this.initial_loadfiles_timer_tick);
            // 
            // edge_transit_timer
            // 
            this.edge_transit_timer.Tick += new System.EventHandler(this.edge_transit_timer_tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(427, 277);
            this.Controls.Add(this.lvDijkstraMove);
            this.Controls.Add(this.label5);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "DijkstraMove V2.0";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        System.Windows.Forms.ListView lvDijkstraMove;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        System.Windows.Forms.Label label5;
        private System.Windows.Forms.Timer next_move_timer;
        private System.Windows.Forms.Timer initial_loadfiles_timer;
        private System.Windows.Forms.Timer edge_transit_timer;

    }
}
