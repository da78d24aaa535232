namespace Solrenor.ProductCodes
{
   /// <summary>
   /// The 'K' family units that are not TC units. Nothing in the product code changes their
   /// layout, so they keep the base variant's pages: the network groups of their ports and no
   /// port tabs.
   /// </summary>
   class OSA_52 : SpecificProduct
   {
      public OSA_52()
      {
      }
   }
}
