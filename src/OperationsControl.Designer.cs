namespace NationalInstruments.TestStand.Profiler
{
    partial class OperationsControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listView = new SortableVirtualListView(this);
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.ConnectedSelection = null;
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.HideSelection = false;
            this.listView.Location = new System.Drawing.Point(0, 0);
            this.listView.Name = "listView";
            this.listView.ShowGroups = false;
            this.listView.Size = new System.Drawing.Size(265, 214);
            this.listView.TabIndex = 1;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.VirtualMode = true;
            this.listView.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listView_RetrieveVirtualItem);
            // 
            // OperationsControl
            // 
            this.Controls.Add(this.listView);
            this.Name = "OperationsControl";
            this.Size = new System.Drawing.Size(265, 214);
            this.ResumeLayout(false);
        }

        #endregion

        private SortableVirtualListView listView;
    }
}
