// The namespaces that the usings of Main and TableListReposition name; they hold nothing here.
namespace U3D.Res.Loader
{
}

namespace U3D.Res.Table
{
}
