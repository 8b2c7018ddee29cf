using System;

[Serializable]
public class ItemDescription
{
}
