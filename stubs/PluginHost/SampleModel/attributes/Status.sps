[Progress]
SM_DATE_RELEASED
SM_ASS_ON_HOLD
SM_PART_FAB_BY
[AssemblyCategories]
SM_QS_CATEGORY
[MaterialandPurchasingDetails]
[DocumentManagement]
