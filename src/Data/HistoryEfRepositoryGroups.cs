namespace MelveVo.Plugin.Misc.HistoryofChanges.Data
{
    public partial class HistoryEfRepository<TEntity>
    {
        //entity groups of the history records: the entity's type name
        private const string SPHISTORYPRODUCTPROPERTY_AUDIT = "Product";
        private const string SPHISTORYCATEGORYPROPERTY_AUDIT = "Category";
        private const string SPHISTORYMANUFACTURERPROPERTY_AUDIT = "Manufacturer";
        private const string SPHISTORYCUSTOMERPROPERTY_AUDIT = "Customer";
        private const string SPHISTORYPRODUCTPROPERTY_CATEGORYPRODUCT_AUDIT = "ProductCategory";
        private const string SPHISTORYPRODUCTPROPERTY_MANUFACTURERPRODUCT_AUDIT = "ProductManufacturer";
        private const string SPHISTORYPRODUCTPROPERTY_PICTURE_AUDIT = "ProductPicture";
        private const string SPHISTORYPRODUCTPROPERTY_AUDIT_PRODUCTATTRIBUTECOMBINATION = "ProductAttributeCombination";
        private const string SPHISTORYCUSTOMERPROPERTY_ADDRESS_AUDIT = "Address";
    }
}
