// Stand-in for Mojang's Minecraft server, which no registry serves. Minecraft Server Control starts it
// with `java -jar`, writes commands to its stdin and reads its stdout. It only logs each command it reads;
// on "stop", or when stdin closes, it exits.
import java.io.BufferedReader;
import java.io.InputStreamReader;

public class MinecraftServer {
    public static void main(String[] args) throws Exception {
        System.out.println("[Server] Done! Stand-in Minecraft server is ready");
        BufferedReader input = new BufferedReader(new InputStreamReader(System.in));
        String command;
        while ((command = input.readLine()) != null) {
            if (command.trim().equals("stop")) {
                System.out.println("[Server] Stopping the server");
                return;
            }
            System.out.println("[Server] Command received: " + command);
        }
    }
}
