namespace RentApartment.Core.Display;

/// <summary>รายการแสดงผลบิล</summary>
public sealed record BillLineItem(string Label, decimal Amount, string? Detail = null);
