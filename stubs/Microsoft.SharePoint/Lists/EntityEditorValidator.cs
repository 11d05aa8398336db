// Stand-in for SharePoint's server object model: the entity editor's own validator. With
// ValidatorEnabled, an entry that did not resolve makes the page invalid.
using System;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public partial class EntityEditorWithPicker : IValidator
    {
        private bool _isValid = true;

        bool IValidator.IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        string IValidator.ErrorMessage { get; set; }

        void IValidator.Validate()
        {
            _isValid = !ValidatorEnabled || ResolvedEntities.Count == _entities.Count;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.Validators.Add(this);
            }
        }
    }
}
