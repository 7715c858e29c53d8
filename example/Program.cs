// placeholder, replaced by the example program
public static class Program { public static void Main(string[] args) { } }
