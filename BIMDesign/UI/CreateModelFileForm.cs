// Dialog listing the site's models of a discipline: the checked ones get a design file.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.Model;

namespace milavan.BIMDesign.UI
{
    public class CreateModelFileForm<TModel> : Form where TModel : milavanModelBase, new()
    {
        public CivilTypes CivilType { get; }
        /// <summary>Used to list the site's models.</summary>
        protected TModel mModelBase = new TModel();
        /// <summary>The models offered (each shows its Created state).</summary>
        public List<milavanModelBase> mModelBases = new List<milavanModelBase>();
        /// <summary>After OK: the checked models, and the one whose file is left active.</summary>
        public List<milavanModelBase> milavanModels = new List<milavanModelBase>();
        public milavanModelBase mCreateModel;
        /// <summary>The add-in the dialog belongs to.</summary>
        public virtual Bentley.ResourceManagement.IMatchLifetime CommandAddIn => null;

        readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public CreateModelFileForm(CivilTypes civilType)
        {
            CivilType = civilType;
            Text = "创建文件";
            ClientSize = new Size(360, 300);
            StartPosition = FormStartPosition.CenterScreen;
            var ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            Controls.Add(list);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            ok.Click += (s, e) =>
            {
                milavanModels = list.CheckedItems.Cast<milavanModelBase>().ToList();
                mCreateModel = list.SelectedItem is milavanModelBase m && milavanModels.Contains(m) ? m : milavanModels.FirstOrDefault();
            };
            InitalizeTitle();
            InitalizeModels();
            // Models without a file yet are checked.
            foreach (var m in mModelBases) list.Items.Add(m, !m.Created);
        }

        public virtual void InitalizeTitle() { }

        public virtual void InitalizeModels() =>
            mModelBases = mModelBase.GetModelBases(ProjectManager.Instance.ActiveRailPointCode);
    }
}
