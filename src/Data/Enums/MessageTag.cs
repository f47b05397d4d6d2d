/*
 * Names the business area a message concerns, using contiguous explicit values from 0 to 16.
 */
namespace Dallanix.Data.Enums
{
    public enum MessageTag
    {
        Company = 0,
        User = 1,
        Document = 2,
        Contact = 3,
        Product = 4,
        Journal = 5,
        Maintainance = 6,

        ProductStockCard = 7,
        ProductDetail = 8,
        DocumentList = 9,
        DocumentForm = 10,
        Employee = 11,
        EmployeeDetail = 12,
        Payroll = 13,
        PayrollForm = 14,
        BankAccount = 15,
        BankStatement = 16,
    }
}
