using System.Linq;
using System.Reflection;
using Autofac;
using ReactiveUI;
using Resto.Front.Api.Data.Brd;

namespace ZallaTix.Sdk.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Keeps the digits and writes a Russian number (a leading 8, or ten digits alone) as +7...;
        /// text without digits gives null.
        /// </summary>
        public static string? NormalizePhone(this string? phone)
        {
            var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
            if (digits.Length == 0)
            {
                return null;
            }

            if (digits.Length == 11 && digits[0] == '8')
            {
                digits = digits.Substring(1);
            }

            return "+" + (digits.Length == 10 ? "7" : "") + digits;
        }

        /// <summary>
        /// The main phone, else the first one, else null.
        /// </summary>
        public static string? GetPhone(this IClient client) =>
            (client.Phones.FirstOrDefault(phone => phone.IsMain) ?? client.Phones.FirstOrDefault())?.PhoneValue;

        /// <summary>
        /// The main email, else the first one, else null.
        /// </summary>
        public static string? GetEmail(this IClient client) =>
            (client.Emails.FirstOrDefault(email => email.IsMain) ?? client.Emails.FirstOrDefault())?.EmailValue;

        /// <summary>
        /// Registers every public concrete "...ViewModel" as itself, and the class named with "View" in
        /// its place as its IViewFor, as the Ninject module does.
        /// </summary>
        public static void RegisterAssemblyScreens(this ContainerBuilder builder, Assembly assembly)
        {
            var exportedTypes = assembly.GetExportedTypes();
            foreach (var viewModel in exportedTypes.Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("ViewModel")))
            {
                builder.RegisterType(viewModel).AsSelf();
                var view = exportedTypes.SingleOrDefault(t => t.IsClass && !t.IsAbstract && t.Name == viewModel.Name.Replace("ViewModel", "View"));

                if (view is not null)
                {
                    builder.RegisterType(view).As(typeof(IViewFor<>).MakeGenericType(viewModel));
                }
            }
        }
    }
}
