// Namespaces that the add-in's files import; nothing is used from them yet.
namespace milavan.BIMDesign.ItemType { }
namespace milavan.BIMDesign.PreStation.SlopeSlendering { }
