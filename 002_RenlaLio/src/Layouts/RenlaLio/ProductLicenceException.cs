/*
 * An exception that always carries the same fixed message about a faulty product install.
 */
using System;

namespace RenlaLio.Layouts.RenlaLio
{
    public class ProductLicenceException : Exception
    {
        public ProductLicenceException()
            : base("Product is not correctly installed. Please use original Setup Wizard to install the product.")
        {
        }
    }
}
