/*
 * Shows validation errors on a page by finding, for each error, the label named "error" plus its
 * field name and setting its text. Each label it fills is remembered, so ClearErrors blanks only
 * those labels. Errors with no matching label on the page are skipped.
 */
using ZenlaTix.Pages.Componentes.ValidationLabel;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZenlaTix.Util
{
    public class ValidatorDisplay
    {

        private Page page;
        private List<ValidationLabel> labelList;

        public ValidatorDisplay(Page page)
        {
            this.page = page;
            this.labelList = new List<ValidationLabel>();
        }
        
        public void ClearErrors()
        {
            foreach (ValidationLabel l in this.labelList)
            {
                l.Text = "";
            }

            // Forgetting the labels here means a later ShowErrors starts its list from scratch.
            this.labelList.Clear();
        }
        public void ShowErrors(List<AValidationError> ErrorList) {
            foreach (AValidationError error in ErrorList) {
                FindAndShow(error.Campo, error.Texto);
            }
        }
        private void FindAndShow(string field, string message)
        {
            // For example, the field "Email" looks up the label named "errorEmail".
            ValidationLabel l = page.FindByName<ValidationLabel>("error" + field);
            if (l != null)
            {
                l.Text = message;
                labelList.Add(l);
            }
        }

    }
}
