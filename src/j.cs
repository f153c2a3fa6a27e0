namespace web.velveria.co.kr.Controllers
{
    // A JSON answer that carries one value.
    public class j<T>
    {
        public j(T data)
        {
            this.data = data;
        }

        public T data { get; set; }
    }
}
