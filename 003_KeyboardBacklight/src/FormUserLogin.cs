/*
 * Login dialog for the operator. It shows the UserContext's line name and employee number, and
 * Login writes them back and closes with OK once an employee number has been entered.
 */
using System.Drawing;
using System.Windows.Forms;

namespace KeyboardBacklight
{
    /// <summary>
    /// Login of the operator: line name and employee number; OK needs an employee number.
    /// </summary>
    class FormUserLogin : Form
    {
        private readonly UserContext _userContext;
        private readonly TextBox _lineName = new TextBox { Left = 100, Top = 12, Width = 180 };
        private readonly TextBox _employeeNumber = new TextBox { Left = 100, Top = 44, Width = 180 };

        public FormUserLogin(UserContext userContext)
        {
            _userContext = userContext;
            Text = "用户登录";
            ClientSize = new Size(300, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            _lineName.Text = userContext.LineName;
            _employeeNumber.Text = userContext.EmployeeNumber;
            // The login button has no DialogResult, so the form stays open when Login rejects the
            // input. Enter triggers it through AcceptButton, and Escape triggers the cancel
            // button.
            var ok = new Button { Text = "登录", Left = 120, Top = 80 };
            var cancel = new Button { Text = "取消", Left = 205, Top = 80, DialogResult = DialogResult.Cancel };
            ok.Click += (_, __) => Login();
            Controls.AddRange(new Control[]
            {
                new Label { Text = "线体名称", Left = 12, Top = 15, AutoSize = true }, _lineName,
                new Label { Text = "工号", Left = 12, Top = 47, AutoSize = true }, _employeeNumber,
                ok, cancel
            });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public TextBox LineNameBox => _lineName;

        public TextBox EmployeeNumberBox => _employeeNumber;

        public void Login()
        {
            // Blank or whitespace-only numbers are refused. The line name may be empty.
            if (string.IsNullOrWhiteSpace(_employeeNumber.Text))
            {
                MessageBox.Show("请输入工号", Text);
                return;
            }
            _userContext.LineName = _lineName.Text;
            // Only the employee number is trimmed; the line name is stored as typed.
            _userContext.EmployeeNumber = _employeeNumber.Text.Trim();
            DialogResult = DialogResult.OK;
        }
    }
}
