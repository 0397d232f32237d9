/// <summary>
/// Задача, которая запускается вызовом Begin и сообщает о завершении через Promise
/// </summary>
public interface ITask
{
	Promise Begin();
}
