// The GPS utility namespace that the GPRS tables import; it declares no type of its own.
namespace JALVOLIO.GPS.Utils
{
}
