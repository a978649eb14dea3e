/*
 * Checks the two configuration pages' form checks by building each page with its controls filled
 * in through reflection. Chosen values are set, FormValidated is called, and the message label is
 * read afterwards, so FormValidated must run before Message. Page<T> creates the controls and
 * applies name and value pairs in order. With appends overriding pairs to a complete valid set.
 * Each test starts from that valid set, spoils or leaves out fields, and checks the single message
 * that lists every problem.
 */
using System;
using System.Reflection;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Xunit;
using EnforcementPointPage = IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.TSPMConfigurationPage;
using RoleProviderPage = IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer.TSPMConfigurationPage;

namespace Tests
{
    public class PageTests
    {
        /// <summary>The page with the controls its view declares: text boxes, check boxes, the logging level lists and the message label.</summary>
        static T Page<T>(params object[] values) where T : new()
        {
            T page = new T();
            // Only non-public instance fields are filled; a control field of any other type stays
            // null, and setting a value on it later fails.
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(ListBox))
                {
                    ListBox list = new ListBox();
                    // Every list gets the same five items, so a pair can select any of these names
                    // by value.
                    list.Items.Add("Off"); list.Items.Add("Error"); list.Items.Add("Warning"); list.Items.Add("Information"); list.Items.Add("Verbose");
                    field.SetValue(page, list);
                }
                else if (field.FieldType == typeof(InputFormTextBox) || field.FieldType == typeof(InputFormCheckBox) || field.FieldType == typeof(Label))
                {
                    // Text boxes, check boxes and the label each get a fresh control in its
                    // default empty state. The empty-page tests rely on this to see every required
                    // field missing.
                    field.SetValue(page, Activator.CreateInstance(field.FieldType));
                }
            }
            // Values come as name and value pairs: even positions name a field and odd positions
            // hold its value, so an odd count makes values[i + 1] throw. Pairs are applied in
            // order, so a later pair for the same field wins.
            for (int i = 0; i < values.Length; i += 2)
            {
                // A name that matches no field gives a null FieldInfo and throws here.
                object control = typeof(T).GetField((string)values[i], BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
                // Check boxes take a bool and lists take a selected value; everything else is cast
                // to TextBox, so a pair may name only these three kinds of control.
                if (control is CheckBox) ((CheckBox)control).Checked = (bool)values[i + 1];
                else if (control is ListBox) ((ListBox)control).SelectedValue = (string)values[i + 1];
                else ((TextBox)control).Text = (string)values[i + 1];
            }
            return page;
        }

        /// <summary>
        /// Reads the text FormValidated left in the lblMessage label; the tests expect it to be
        /// empty after a successful validation.
        /// </summary>
        static string Message(object page)
        {
            return ((Label)page.GetType().GetField("lblMessage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page)).Text;
        }

        static readonly object[] ValidEnforcementPoint = { "txtHost", "127.0.0.1", "txtPort", "8085", "txtADBaseDN", "dc=example,dc=com", "checkEnableHTTPModule", true,
            "comboHTTPModuleLoggingLevel", "Warning", "comboItemEventReceiverLoggingLevel", "Information" };

        /// <summary>
        /// Returns valid followed by more. Because Page applies pairs in order, the extra pairs
        /// override: With(ValidEnforcementPoint, "txtPort", "80a") sets the port first to 8085 and
        /// then to 80a.
        /// </summary>
        static object[] With(object[] valid, params object[] more)
        {
            object[] all = new object[valid.Length + more.Length];
            valid.CopyTo(all, 0);
            more.CopyTo(all, valid.Length);
            return all;
        }

        [Fact]
        public void EnforcementPointPageNamesEveryMissingOrWrongFieldInOneMessage()
        {
            EnforcementPointPage valid = Page<EnforcementPointPage>(ValidEnforcementPoint);
            Assert.True(valid.FormValidated());
            Assert.Equal("", Message(valid));

            // With no values set, every required field is reported in a fixed order, after the
            // rule that at least one component must be selected.
            EnforcementPointPage empty = Page<EnforcementPointPage>();
            Assert.False(empty.FormValidated());
            Assert.Equal("Error: Invalid values for configuration settings - At least one Enforcement Point component must be selected, Host, Port, AD Base DN, "
                + "HTTP Module Logging Level, Item Event Receiver Logging Level.  Changes not saved.", Message(empty));

            // Only the port fails, and the message says why rather than just naming the field.
            EnforcementPointPage port = Page<EnforcementPointPage>(With(ValidEnforcementPoint, "txtPort", "80a"));
            Assert.False(port.FormValidated());
            Assert.Equal("Error: Invalid values for configuration settings - Port (non numeric).  Changes not saved.", Message(port));

            // Turning on both transport SSL and client certificate authentication makes the four
            // certificate fields required. The next assertion shows that client certificate
            // authentication alone passes without them.
            EnforcementPointPage certificate = Page<EnforcementPointPage>(With(ValidEnforcementPoint, "checkEnableTransportSSL", true, "checkEnableClientCertAuthentication", true));
            Assert.False(certificate.FormValidated());
            Assert.Equal("Error: Invalid values for configuration settings - Client Certificate Find Value, Client Certificate Find Type, "
                + "Client Certificate Store Location, Client Certificate Store Name.  Changes not saved.", Message(certificate));
            Assert.True(Page<EnforcementPointPage>(With(ValidEnforcementPoint, "checkEnableClientCertAuthentication", true)).FormValidated());
        }

        static readonly object[] ValidRoleProvider = { "txtHost", "127.0.0.1", "txtPort", "8085", "txtADBaseDN", "dc=example,dc=com",
            "txtApplicationName", "Read Only Role Provider", "txtElementID", "Read Only Role Provider", "comboRoleProviderLoggingLevel", "Warning" };

        [Fact]
        public void RoleProviderPageNamesEveryMissingFieldAndTakesMembershipAttributesOnlyAsXmlAttributes()
        {
            Assert.True(Page<RoleProviderPage>(ValidRoleProvider).FormValidated());
            // Membership provider text is accepted as attributes with quoted values, in double or
            // single quotes.
            Assert.True(Page<RoleProviderPage>(With(ValidRoleProvider, "txtMembershipProviderConfig", "type=\"A, B\" applicationName='/'")).FormValidated());

            RoleProviderPage empty = Page<RoleProviderPage>();
            Assert.False(empty.FormValidated());
            Assert.Equal("Error: Invalid values for configuration settings - Host, Port, AD Base DN, Application Name, Element ID, Logging Level.  Changes not saved.", Message(empty));

            // An unquoted attribute value is rejected; with a non-numeric port also set, both
            // problems appear in one message, the port first.
            RoleProviderPage membership = Page<RoleProviderPage>(With(ValidRoleProvider, "txtMembershipProviderConfig", "type=A", "txtPort", "x"));
            Assert.False(membership.FormValidated());
            Assert.Equal("Error: Invalid values for configuration settings - Port (non numeric), Membership Provider configuration.  Changes not saved.", Message(membership));

            // With find value and find type given, only the two missing store settings are named.
            RoleProviderPage certificate = Page<RoleProviderPage>(With(ValidRoleProvider, "checkEnableTransportSSL", true, "checkEnableClientCertAuthentication", true,
                "txtClientCertFindValue", "CN=pep", "txtClientCertFindType", "FindBySubjectName"));
            Assert.False(certificate.FormValidated());
            Assert.Equal("Error: Invalid values for configuration settings - Client Certificate Store Location, Client Certificate Store Name.  Changes not saved.", Message(certificate));
        }
    }
}
